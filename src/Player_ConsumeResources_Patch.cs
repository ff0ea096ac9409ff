/*
 * Runs before Player.ConsumeResources for the local player when CraftFromDrawers is on. For each
 * requirement that applies at the current crafting station, it computes the shortfall against what
 * the inventory already holds. It then moves that many items out of the drawers into the
 * inventory, so the game's own consumption finds them there.
 */
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Lets crafting and building draw materials from the drawers: when a recipe is consumed, missing amounts are
    /// pulled out of the nearby drawers into the inventory first.
    /// </summary>
    [HarmonyPatch(typeof(Player), "ConsumeResources")]
    internal static class Player_ConsumeResources_Patch
    {
        /// <summary>
        /// Higher-than-normal priority puts this prefix ahead of normal-priority prefixes, so they
        /// already see the topped-up inventory.
        /// </summary>
        [HarmonyPrefix, HarmonyPriority(Priority.HigherThanNormal)]
        private static void Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            if (!ModConfig.CraftFromDrawers.Value || __instance != Player.m_localPlayer) return;
            if (requirements == null) return;
            // The drawer withdrawal runs inside CraftContext.Without.
            CraftContext.Without(() => PrepareResourcesFromDrawers(__instance, requirements, qualityLevel, itemQuality, multiplier));
        }

        private static void PrepareResourcesFromDrawers(Player player, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            CraftingStation wanted = player.GetCurrentCraftingStation();
            Inventory inventory = player.GetInventory();
            if (inventory == null) return;

            foreach (Piece.Requirement requirement in requirements)
            {
                if (requirement == null || requirement.m_resItem == null) continue;
                // At a station, only requirements whose upgrader flag matches the station's apply.
                // With no station, upgrader-only requirements are skipped.
                if (wanted != null && wanted.m_upgrader != requirement.m_upgraderResource) continue;
                if (wanted == null && requirement.m_upgraderResource) continue;

                // Example: GetAmount(2) = 5 with multiplier 3 needs 15; holding 4 leaves 11
                // missing, which is taken from the drawers.
                int amount = requirement.GetAmount(qualityLevel) * multiplier;
                if (amount <= 0) continue;
                string name = requirement.m_resItem.m_itemData?.m_shared?.m_name;
                if (string.IsNullOrEmpty(name)) continue;

                int inBackpack = inventory.CountItems(name, itemQuality, true);
                int missing = amount - inBackpack;
                if (missing > 0)
                {
                    // Drawers are searched by the item's shared name first, then by its prefab
                    // name if that finds nothing.
                    int taken = DrawerNetwork.TakeForCraft(name, missing);
                    if (taken <= 0 && requirement.m_resItem.gameObject != null)
                    {
                        taken = DrawerNetwork.TakeForCraft(requirement.m_resItem.gameObject.name, missing);
                    }
                    if (taken > 0)
                    {
                        // The new stack is built from ItemInfo's entry for the prefab when one
                        // exists, otherwise from the requirement's own ItemDrop.
                        ItemDrop definition = ItemInfo.Get(requirement.m_resItem.gameObject.name) ?? requirement.m_resItem;
                        ItemDrop.ItemData item = ItemInfo.NewStack(definition, taken, "");
                        // If AddItem refuses the stack, it is appended to the list returned by
                        // GetAllItems, so the taken amount still lands in the inventory's item
                        // list.
                        if (!inventory.AddItem(item)) inventory.GetAllItems().Add(item);
                    }
                }
            }
        }
    }
}
