/*
 * Closes the ledger panel when the inventory GUI opens for a container; opening it without one
 * leaves the panel alone.
 */
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(InventoryGui), "Show")]
    internal static class InventoryGui_Show_Patch
    {
        private static void Postfix(Container container)
        {
            if (container != null) LedgerPanel.Close();
        }
    }
}
