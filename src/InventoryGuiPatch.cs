using HarmonyLib;

namespace ArcadeDrawers
{
    // The ledger panel closes with the inventory and whenever a container is opened.
    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    internal static class InventoryGui_Hide_Patch
    {
        private static void Postfix()
        {
            LedgerPanel.Close();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Show")]
    internal static class InventoryGui_Show_Patch
    {
        /// <summary>
        /// A null container means the plain inventory was shown, so the panel stays open; only
        /// opening a container closes it.
        /// </summary>
        private static void Postfix(Container container)
        {
            if (container != null)
                LedgerPanel.Close();
        }
    }
}
