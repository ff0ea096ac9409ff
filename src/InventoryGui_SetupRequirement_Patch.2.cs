using System;
using HarmonyLib;

namespace ArcadeDrawers
{
    // CraftContext covers the setup of a recipe requirement, so the drawer networks are
    // counted for the requirement display as well.
    [HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
    internal static class InventoryGui_SetupRequirement_Patch
    {
        private static void Prefix(Player player, out bool __state)
        {
            __state = CraftContext.Enter(player);
        }

        /// <summary>
        /// The finalizer runs even when SetupRequirement throws, so the context opened in the
        /// prefix is always left again.
        /// </summary>
        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }
}
