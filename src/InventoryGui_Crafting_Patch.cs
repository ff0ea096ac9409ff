/*
 * Brackets each crafting-panel method of InventoryGui with CraftContext.Enter and Exit. Each
 * prefix keeps Enter's result as Harmony state, and the matching finalizer hands it to Exit, so
 * Exit runs even if the game method throws; the finalizers return the exception unchanged, so it
 * still propagates. DoCrafting also handles recipes that need only one of their ingredients:
 * before the game checks the inventory, it moves enough of one ingredient from the drawers into
 * the inventory for the game to pay with it. DoCrafting's prefix runs at first priority and its
 * finalizer at last, so the context surrounds other patches on that method.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class InventoryGui_Crafting_Patch
    {
        [HarmonyPatch("UpdateCraftingPanel")]
        [HarmonyPrefix]
        private static void UpdateCraftingPanel_Prefix(out bool __state) { __state = CraftContext.Enter(Player.m_localPlayer); }

        [HarmonyPatch("UpdateCraftingPanel")]
        [HarmonyFinalizer]
        private static Exception UpdateCraftingPanel_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("UpdateRecipe")]
        [HarmonyPrefix]
        private static void UpdateRecipe_Prefix(Player player, out bool __state) { __state = CraftContext.Enter(player); }

        [HarmonyPatch("UpdateRecipe")]
        [HarmonyFinalizer]
        private static Exception UpdateRecipe_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("SetupRequirementList")]
        [HarmonyPrefix]
        private static void SetupRequirementList_Prefix(Player player, out bool __state) { __state = CraftContext.Enter(player); }

        [HarmonyPatch("SetupRequirementList")]
        [HarmonyFinalizer]
        private static Exception SetupRequirementList_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("UpdateRecipeList")]
        [HarmonyPrefix]
        private static void UpdateRecipeList_Prefix(out bool __state) { __state = CraftContext.Enter(Player.m_localPlayer); }

        [HarmonyPatch("UpdateRecipeList")]
        [HarmonyFinalizer]
        private static Exception UpdateRecipeList_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("OnTabUpgradePressed")]
        [HarmonyPrefix]
        private static void OnTabUpgradePressed_Prefix(out bool __state) { __state = CraftContext.Enter(Player.m_localPlayer); }

        [HarmonyPatch("OnTabUpgradePressed")]
        [HarmonyFinalizer]
        private static Exception OnTabUpgradePressed_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("OnCraftPressed")]
        [HarmonyPrefix]
        private static void OnCraftPressed_Prefix(out bool __state) { __state = CraftContext.Enter(Player.m_localPlayer); }

        [HarmonyPatch("OnCraftPressed")]
        [HarmonyFinalizer]
        private static Exception OnCraftPressed_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPatch("DoCrafting")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void DoCrafting_Prefix(Player player, Recipe ___m_craftRecipe, ItemDrop.ItemData ___m_craftUpgradeItem,
                                               bool ___m_multiCrafting, int ___m_multiCraftAmount, out bool __state)
        {
            __state = CraftContext.Enter(player);

            if (!ModConfig.CraftFromDrawers.Value || player == null || player != Player.m_localPlayer) return;

            Recipe recipe = ___m_craftRecipe;
            // Only recipes where any one ingredient suffices are handled here.
            if (recipe == null || !recipe.m_requireOnlyOneIngredient || recipe.m_resources == null) return;

            // Quality is one above the upgrade item's, or 1 for a new item: upgrading a quality 2
            // item gives quality 3.
            int quality = ___m_craftUpgradeItem != null ? ___m_craftUpgradeItem.m_quality + 1 : 1;
            int craftMultiplier = ___m_multiCrafting ? ___m_multiCraftAmount : 1;
            CraftingStation station = player.GetCurrentCraftingStation();

            foreach (Piece.Requirement resource in recipe.m_resources)
            {
                if (resource?.m_resItem == null) continue;
                // At a station, only resources whose upgrader flag matches the station's are
                // considered; with no station, upgrader resources are skipped.
                if (station != null && station.m_upgrader != resource.m_upgraderResource) continue;
                if (station == null && resource.m_upgraderResource) continue;

                string sharedName = resource.m_resItem.m_itemData?.m_shared?.m_name;
                if (string.IsNullOrEmpty(sharedName)) continue;

                // For example, 5 per craft with a multi-craft amount of 2 gives need 10.
                int need = resource.GetAmount(quality) * craftMultiplier;
                if (need <= 0) continue;

                int invCount = 0;
                // The inventory count is taken through CraftContext.Without, apart from the drawer
                // count read next.
                CraftContext.Without(() => invCount = player.GetInventory().CountItems(sharedName));
                // The drawer count is looked up by shared name, then by the resource's prefab name
                // if the first finds none.
                int crafts = DrawerNetwork.CraftCount(sharedName);
                if (crafts <= 0 && resource.m_resItem.gameObject != null)
                    crafts = DrawerNetwork.CraftCount(resource.m_resItem.gameObject.name);
                // Stops when the inventory already covers the ingredient, as the game pays with it;
                // skips the ingredient when the drawers cannot complete it.
                if (invCount >= need) break;
                if (invCount + crafts < need) continue;

                // With need 10 and 4 carried, 6 are asked of the drawers (by shared name, then
                // prefab name) and given to the inventory with no custom data. Since the loop
                // breaks here, at most one ingredient is topped up per craft.
                int missing = need - invCount;
                int taken = DrawerNetwork.TakeForCraft(sharedName, missing);
                if (taken <= 0 && resource.m_resItem.gameObject != null)
                    taken = DrawerNetwork.TakeForCraft(resource.m_resItem.gameObject.name, missing);
                if (taken > 0)
                    ItemInfo.Give(player.GetInventory(), resource.m_resItem, taken, "");
                break;
            }
        }

        [HarmonyPatch("DoCrafting")]
        [HarmonyFinalizer]
        [HarmonyPriority(Priority.Last)]
        private static Exception DoCrafting_Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }
}
