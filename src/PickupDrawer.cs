using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_Patch
    {
        /// <summary>
        /// The prefabs are finished after each ObjectDB load and again after its copy.
        /// </summary>
        private static void Postfix()
        {
            DrawerPrefabs.TryFinalize();
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_Patch
    {
        private static void Postfix()
        {
            DrawerPrefabs.TryFinalize();
        }
    }

    /// <summary>The colours of the small drawings on the drawer.</summary>
    internal static class Palette
    {
        internal static readonly Color CountText = new Color(1f, 0.95f, 0.84f);
        internal static readonly Color BarBack = new Color(0.06f, 0.05f, 0.04f, 0.8f);
        internal static readonly Color BarFill = new Color(0.96f, 0.74f, 0.24f, 0.95f);
        internal static readonly Color BarFull = new Color(0.3f, 0.88f, 0.52f, 0.95f);
    }

    [HarmonyPatch(typeof(Player), "ConsumeResources")]
    internal static class Player_ConsumeResources_Patch
    {
        private static bool Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            // Anything other than the local player's crafting with this option on goes to the
            // game's own code.
            if (!ModConfig.CraftFromDrawers.Value || __instance != Player.m_localPlayer || requirements == null)
            {
                return true;
            }
            // The resource-taking step runs inside CraftContext.Without, and the game's original
            // is then skipped.
            CraftContext.Without(() => Consume(__instance, requirements, qualityLevel, itemQuality, multiplier));
            return false;
        }

        private static void Consume(Player player, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            var station = player.GetCurrentCraftingStation();
            var inventory = player.GetInventory();
            foreach (var requirement in requirements)
            {
                // The same rule as the game: upgrader resources are paid only at an upgrader
                // station, and ordinary ones only elsewhere.
                if ((station && station.m_upgrader != requirement.m_upgraderResource)
                    || (station == null && requirement.m_upgraderResource)
                    || requirement.m_resItem == null)
                {
                    continue;
                }
                var amount = requirement.GetAmount(qualityLevel) * multiplier;
                if (amount <= 0)
                {
                    continue;
                }
                var prefab = requirement.m_resItem.m_itemData.m_shared.m_name;
                // The inventory is used first and the drawers cover only the remainder. With an
                // amount of 10 and 6 carried, 6 come from the inventory and 4 from the drawers.
                var fromInventory = Mathf.Min(amount, inventory.CountItems(prefab, itemQuality, true));
                if (fromInventory > 0)
                {
                    inventory.RemoveItem(prefab, fromInventory, itemQuality, true);
                }
                var rest = amount - fromInventory;
                if (rest > 0)
                {
                    DrawerNetwork.TakeForCraft(prefab, rest);
                }
            }
        }
    }
}
