namespace ArcadeDrawers;

using UnityEngine;

/// <summary>
/// Lives on each compartment trigger and relays interaction to the owning <see cref="Drawer"/>.
/// A collider belongs to exactly one compartment, which is what makes per-compartment
/// interaction possible.
/// </summary>
public class DrawerSlot : MonoBehaviour, Hoverable, Interactable
{
    public int m_slot;

    private Drawer? _drawer;
    private Drawer? Owner
    {
        get
        {
            // Resolved lazily and cached. Unity's null check makes it look up again once the
            // cached drawer is destroyed.
            if (_drawer == null) _drawer = GetComponentInParent<Drawer>();
            return _drawer;
        }
    }

    public string GetHoverText() => Owner != null ? Owner.GetHoverText(m_slot) : string.Empty;

    public string GetHoverName() => Owner != null ? Owner.DisplayName : string.Empty;

    public float GetHoverOffset() => 0f;

    /// <summary>
    /// With no owning drawer the interaction reports false.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt) =>
        Owner != null && Owner.Interact(m_slot, user, hold, alt);

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) =>
        Owner != null && Owner.UseItem(m_slot, user, item);
}
