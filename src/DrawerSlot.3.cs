using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Input area of one compartment, child of the drawer model. Routes the
    /// interaction to its parent drawer together with its compartment index.
    /// </summary>
    public class DrawerSlot : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>Compartment this collider belongs to.</summary>
        public int m_slot;

        private Drawer _drawer;

        /// <summary>
        /// The lookup result is cached; while no Drawer is found, each call searches the parents
        /// again.
        /// </summary>
        private Drawer Owner =>
            _drawer != null ? _drawer : (_drawer = GetComponentInParent<Drawer>());

        public string GetHoverText() =>
            Owner != null ? Owner.GetHoverText(m_slot) : string.Empty;

        public string GetHoverName() =>
            Owner != null ? Owner.DisplayName : string.Empty;

        /// <summary>Vertical offset of the hover text.</summary>
        public float GetHoverOffset() => 0f;

        public bool Interact(Humanoid user, bool hold, bool alt) =>
            Owner != null && Owner.Interact(m_slot, user, hold, alt);

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) =>
            Owner != null && Owner.UseItem(m_slot, user, item);
    }
}
