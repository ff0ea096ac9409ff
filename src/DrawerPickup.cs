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
        var instances = InstancesField?.GetValue(null) as List<ItemDrop>;
        if (instances == null) return;
        // The loop runs over a copy, because storing can destroy drops and change the list during
        // iteration.
        foreach (ItemDrop drop in instances.ToList())
        {
            // Each drop is tried separately, so one failure does not stop the rest. Only the first
            // failure is logged.
            try { TryStore(drop); }
            catch (Exception ex)
            {
                if (!_loggedError)
                {
                    _loggedError = true;
                    ArcadeDrawersPlugin.Log.LogError($"Pickup of '{(drop != null ? drop.name : "?")}' failed: {ex}");
                }
            }
        }
    }

    private static void TryStore(ItemDrop drop)
    {
        if (drop == null || drop.IsPiece()) return;
        var view = drop.GetComponent<ZNetView>();
        if (view == null || !view.IsValid()) return;
        drop.Load();
        ItemDrop.ItemData item = drop.m_itemData;
        if (item == null || item.m_stack <= 0 || !ItemInfo.CanStore(item)) return;
        // The stored name is the item's real prefab; the clean game object name
        // is the fallback for items where it cannot be found.
        string prefab = ItemInfo.GetPrefabName(item);
        if (string.IsNullOrEmpty(prefab)) prefab = ItemInfo.CleanPrefabName(drop.gameObject.name);
        // useFree is false, so ground items go only into drawers that already hold them. Range is
        // measured from the drop itself.
        int moved = DrawerNetwork.Deposit(prefab, ItemInfo.DataKey(item), item.m_stack,
            drop.transform.position, ModConfig.PickupRange.Value,
            false, Delivery.DropHere);
        if (moved > 0)
        {
            // Ownership is taken only for a drop that was stored, so the Destroy or Save below
            // acts as owner.
            if (!view.IsOwner()) view.ClaimOwnership();
            ArcadeDrawersPlugin.Log.LogInfo($"[ArcadeDrawers] Ground pickup stored {moved}x '{prefab}'!");
            // When the whole stack is stored, the networked object is destroyed.
            if (moved >= item.m_stack) view.Destroy();
            else
            {
                // Partial deposit: shrink the stack and save it so the change
                // reaches all clients.
                item.m_stack -= moved;
                SaveMethod?.Invoke(drop, null);
            }
        }
    }
}
