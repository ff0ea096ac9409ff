/*
 * Harmony postfixes add stock held in the drawer network to the game's item counts and presence
 * checks, but only while CraftContext is active and the inventory is the local one.
 */
using System;
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(Inventory), "CountItems")]
    internal static class Inventory_CountItems_Patch
    {
        private static void Postfix(Inventory __instance, string name, int quality, ref int __result)
        {
            // Only counts for a quality of 1 or less get the network amount added, so 3 carried
            // plus 5 in drawers returns 8.
            if (CraftContext.Active && name != null && quality <= 1 && CraftContext.IsLocalInventory(__instance))
                __result += DrawerNetwork.CraftCount(name);
        }
    }

    [HarmonyPatch(typeof(Inventory), "HaveItem", new Type[] { typeof(string), typeof(bool) })]
    internal static class Inventory_HaveItem_Patch
    {
        private static void Postfix(Inventory __instance, string name, ref bool __result)
        {
            if (__result || !CraftContext.Active || name == null)
                return;
            if (!CraftContext.IsLocalInventory(__instance))
                return;

            __result = DrawerNetwork.CraftCount(name) > 0;
        }
    }
}
