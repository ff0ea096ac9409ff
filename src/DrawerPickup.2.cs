using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>Ground-item magnet: loose items of stockable types within range of a drawer are
/// stored in compartments already holding the same type.
/// Scans the static ItemDrop instance list via reflection, throttled by the configured
/// interval, with no Harmony patch.</summary>
internal sealed class DrawerPickup : MonoBehaviour
{
    private static readonly FieldInfo InstancesField = AccessTools.Field(typeof(ItemDrop), "s_instances");
    private static readonly MethodInfo SaveMethod = AccessTools.Method(typeof(ItemDrop), "Save");
    private static bool _loggedError;

    private float _timer;

    private void Update()
    {
        _timer -= Time.deltaTime;
        if (_timer > 0f) return;
        _timer = ModConfig.PickupInterval.Value;
        if (!ModConfig.PickupEnabled.Value) return;
        // Skip reflection entirely when no drawers exist or no local player is present.
        if (Drawer.All.Count == 0 || Player.m_localPlayer == null) return; // cheap skip across the whole world
        var drops = InstancesField?.GetValue(null) as List<ItemDrop>;
        if (drops == null) return;
        foreach (var drop in drops.ToList()) // snapshot copy: items may despawn during the loop
        {
            try { TryStore(drop); }
            catch (Exception ex)
            {
                if (_loggedError) continue;
                _loggedError = true;
                ArcadeDrawersPlugin.Log.LogError($"Pickup of '{(drop != null ? drop.name : "?")}' failed: {ex}");
            }
        }
    }

    private static void TryStore(ItemDrop drop)
    {
        if (drop == null || drop.IsPiece()) return;
        var nview = drop.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return;
        // Ownership is claimed before changing the stack, so this client's stack change and
        // destroy can apply to the item.
        if (!nview.IsOwner()) nview.ClaimOwnership();

        // Loads the networked item data so the stack is current before depositing.
        drop.Load();
        var data = drop.m_itemData;
        if (data == null || data.m_stack <= 0 || !ItemInfo.CanStore(data)) return;
        var prefabName = ItemInfo.GetPrefabName(data);
        if (string.IsNullOrEmpty(prefabName)) prefabName = ItemInfo.CleanPrefabName(drop.gameObject.name);

        // Only same-type compartments are used, never free ones; any overflow is dropped at the
        // item's position.
        int added = DrawerNetwork.Deposit(prefabName, string.Empty, data.m_stack, drop.transform.position,
            ModConfig.PickupRange.Value, false, Delivery.DropHere);
        if (added <= 0) return;

        ArcadeDrawersPlugin.Log.LogInfo($"[ArcadeDrawers] Ground pickup stored {added}x '{prefabName}'!");
        // A fully stored item is removed from the world; a partial one keeps the rest, saved back
        // to its network data.
        if (added >= data.m_stack)
        {
            nview.Destroy();
        }
        else
        {
            data.m_stack -= added;
            SaveMethod?.Invoke(drop, null);
        }
    }
}
