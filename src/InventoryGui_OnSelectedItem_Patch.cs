/*
 * While the ledger panel is open, a move-modifier click on an item in the player's grid, with no
 * drag in progress, stores that whole stack through LedgerPanel and skips the game's handler.
 */
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    internal static class InventoryGui_OnSelectedItem_Patch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod, GameObject ___m_dragGo)
        {
            if (!LedgerPanel.IsOpen || mod != InventoryGrid.Modifier.Move || item == null || ___m_dragGo != null ||
                grid != __instance.m_playerGrid)
                return true;
            LedgerPanel.StoreStack(item);
            return false;
        }
    }
}
