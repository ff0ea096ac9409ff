/*
 * Hover text and interaction both do nothing until the piece's ZNetView is valid; the panel only
 * opens for the local player after a ward access check.
 */
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers
{
    // Counts the drawers within LedgerRange for its hover text and opens the ledger panel.
    public class Ledger : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView _nview;
        private Piece _piece;

        internal string DisplayName { get { return Loc.T("LedgerName"); } }

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _piece = GetComponent<Piece>();
        }

        public string GetHoverText()
        {
            if (_nview == null || !_nview.IsValid())
                return string.Empty;

            float range = ModConfig.LedgerRange.Value;
            // The count is rebuilt from Drawer.All each time the hover text is asked for, skipping
            // null or invalid drawers; a drawer exactly LedgerRange away still counts.
            int count = Drawer.All.Count(d => d != null && d.IsValid && Vector3.Distance(d.transform.position, transform.position) <= range);
            return ItemInfo.Localize(DisplayName + "\n<color=#a0a0a0>" + Loc.T("LedgerHoverRange", count, range) + "</color>\n" + Loc.T("LedgerHoverOpen"));
        }

        public string GetHoverName()
        {
            return DisplayName;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the interact key does nothing, so only a single press can open the panel.
            if (hold || _nview == null || !_nview.IsValid())
                return false;

            Player player = user as Player;
            // Interactions from any humanoid other than the local player are rejected.
            if (player == null || player != Player.m_localPlayer)
                return false;

            // Only players with access to the ward area may open the panel.
            if (!PrivateArea.CheckAccess(transform.position, 0f, flash: true))
                return true;

            // Returning true here marks the interaction as handled.
            LedgerPanel.Open(this);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // Using an item on the ledger is never handled.
            return false;
        }
    }
}
