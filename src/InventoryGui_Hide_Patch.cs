/*
 * Closes the ledger panel whenever the inventory GUI hides.
 */
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    internal static class InventoryGui_Hide_Patch
    {
        private static void Postfix() { LedgerPanel.Close(); }
    }
}
