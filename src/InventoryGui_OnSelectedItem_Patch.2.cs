using HarmonyLib;

namespace ArcadeDrawers
{
    // Shift-clicking a stack in the player grid while the ledger panel is open and nothing
    // is being dragged stores it in the drawers instead of moving it with the vanilla logic.
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    internal static class InventoryGui_OnSelectedItem_Patch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod, UnityEngine.GameObject ___m_dragGo)
        {
            if (!LedgerPanel.IsOpen || mod != InventoryGrid.Modifier.Move || item == null)
                return true;

            // While a stack is being dragged the click belongs to the drag, so the vanilla logic
            // keeps it.
            if (___m_dragGo != null)
                return true;

            // Only stacks in the player's own grid are stored; clicks in a container grid move
            // items as usual.
            if (grid != __instance.m_playerGrid)
                return true;

            LedgerPanel.StoreStack(item);
            // Returning false skips the vanilla move, so the stack is not also moved into an open
            // container.
            return false;
        }
    }
}
