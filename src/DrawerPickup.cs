using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>
/// Ground suction for the base: free item stacks on the ground within range
/// are drawn into the matching drawer - quietly, without the "item picked up"
/// pop-up.
/// </summary>
internal sealed class DrawerPickup : MonoBehaviour
{
    /// <summary>
    /// The game's private list of item drops is read by reflection. If the field is not found,
    /// Update does nothing.
    /// </summary>
    private static readonly FieldInfo InstancesField =
        AccessTools.Field(typeof(ItemDrop), "s_instances");
    private static readonly MethodInfo SaveMethod =
        AccessTools.Method(typeof(ItemDrop), "Save");
    private static bool _loggedError;

    private float _timer;

    private void Update()
    {
        _timer -= Time.deltaTime;
        // The timer limits scans to one every PickupInterval seconds.
        if (_timer > 0f) return;
        _timer = ModConfig.PickupInterval.Value;
        if (!ModConfig.PickupEnabled.Value || Drawer.All.Count == 0
            || Player.m_localPlayer == null) return;
        var Instances = InstancesField?.GetValue(null) as List<ItemDrop>;
        if (Instances == null) return;
        // The loop runs over a copy, because storing can destroy drops and change the list during
        // iteration.
        foreach (ItemDrop Drop in Instances.ToList())
        {
            // Each drop is tried separately, so one failure does not stop the rest. Only the first
            // failure is logged.
            try { TryStore(Drop); }
            catch (Exception Ex)
            {
                if (!_loggedError)
                {
                    _loggedError = true;
                    ArcadeDrawersPlugin.Log.LogError($"Pickup of '{(Drop != null ? Drop.name : "?")}' failed: {Ex}");
                }
            }
        }
    }

    private static void TryStore(ItemDrop Drop)
    {
        if (Drop == null || Drop.IsPiece()) return;
        var View = Drop.GetComponent<ZNetView>();
        if (View == null || !View.IsValid()) return;
        Drop.Load();
        ItemDrop.ItemData Item = Drop.m_itemData;
        if (Item == null || Item.m_stack <= 0 || !ItemInfo.CanStore(Item)) return;
        // The stored name is the item's real prefab; the clean game object name
        // is the fallback for items where it cannot be found.
        string Prefab = ItemInfo.GetPrefabName(Item);
        if (string.IsNullOrEmpty(Prefab)) Prefab = ItemInfo.CleanPrefabName(Drop.gameObject.name);
        // UseFree is false, so ground items go only into drawers that already hold them. Range is
        // measured from the drop itself.
        int Moved = DrawerNetwork.Deposit(Prefab, ItemInfo.DataKey(Item), Item.m_stack,
            Drop.transform.position, ModConfig.PickupRange.Value,
            false, Delivery.DropHere);
        if (Moved > 0)
        {
            // Ownership is taken only for a drop that was stored, so the Destroy or Save below
            // acts as owner.
            if (!View.IsOwner()) View.ClaimOwnership();
            ArcadeDrawersPlugin.Log.LogInfo($"[ArcadeDrawers] Ground pickup stored {Moved}x '{Prefab}'!");
            // When the whole stack is stored, the networked object is destroyed.
            if (Moved >= Item.m_stack) View.Destroy();
            else
            {
                // Partial deposit: shrink the stack and save it so the change
                // reaches all clients.
                Item.m_stack -= Moved;
                SaveMethod?.Invoke(Drop, null);
            }
        }
    }
}
