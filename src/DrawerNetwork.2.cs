using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>Drawer networks: every drawer near a point, optionally only those the
/// player may take from. The crafting cache is invalidated by <see cref="DrawerNetwork.Invalidate"/>.</summary>
internal static class DrawerNetwork
{
    internal static List<SlotRef> Slots(Vector3 center, float range, bool accessible)
    {
        var result = new List<SlotRef>();
        float rangeSq = range * range;
        // Drawers are returned nearest first, so later consumers prefer closer drawers.
        foreach (var d in Drawer.All.Where(d => d != null && d.IsValid)
                     .Select(d => (d, distSq: (d.transform.position - center).sqrMagnitude))
                     .Where(t => t.distSq <= rangeSq).OrderBy(t => t.distSq).Select(t => t.d))
        {
            // With accessible set, drawers in areas the player may not use are skipped.
            if (accessible && !PrivateArea.CheckAccess(d.transform.position, 0f, false, false)) continue;
            for (int i = 0; i < d.Slots; i++) result.Add(new SlotRef(d, i));
        }
        return result;
    }

    // ---------------------------------------------------------- crafting integration

    private static readonly Dictionary<string, int> CraftCounts = new Dictionary<string, int>();
    private static int _craftFrame = -1;
    private static int _craftVersion = -1;
    private static int _version;

    internal static void Invalidate() => _version++;

    /// <summary>Stocked amount of <paramref name="sharedName"/> in reachable drawers
    /// around the player. 0 while the feature is switched off.</summary>
    internal static int CraftCount(string sharedName)
    {
        var player = Player.m_localPlayer;
        if (player == null || string.IsNullOrEmpty(sharedName) || !ModConfig.CraftFromDrawers.Value) return 0;

        // Dictionary over all slots, rebuilt at most once per frame and cache version.
        if (_craftFrame != Time.frameCount || _craftVersion != _version)
        {
            _craftFrame = Time.frameCount;
            _craftVersion = _version;
            CraftCounts.Clear();
            foreach (var slot in Slots(player.transform.position, ModConfig.CraftRange.Value, true))
            {
                int c = slot.Count;
                // Empty slots and items without a shared name add nothing.
                var key = c > 0 ? ItemInfo.SharedName(slot.Item) : null;
                if (key == null) continue;
                CraftCounts.TryGetValue(key, out int sum);
                CraftCounts[key] = sum + c;
            }
        }
        return CraftCounts.TryGetValue(sharedName, out int n) ? n : 0;
    }

    /// <summary>Craft consumption: drops from drawers around the player, discarded.</summary>
    internal static int TakeForCraft(string sharedName, int amount)
    {
        var player = Player.m_localPlayer;
        if (player == null || amount <= 0) return 0;
        int taken = 0;
        foreach (var slot in Slots(player.transform.position, ModConfig.CraftRange.Value, true))
        {
            // Stops as soon as enough was taken; the return may be less than amount when stock
            // runs out.
            if (taken >= amount) break;
            if (slot.Count > 0 && ItemInfo.SharedName(slot.Item) == sharedName)
                taken += slot.Drawer.RequestRemove(slot.Slot, amount - taken, Delivery.Discard);
        }
        return taken;
    }

    // ---------------------------------------------------------------- stock aggregation

    /// <summary>Everything stocked around <paramref name="center"/> aggregated by prefab (free
    /// compartments are counted separately).</summary>
    internal static List<StockEntry> Stock(Vector3 center, float range, out int drawers, out int freeSlots)
    {
        var map = new Dictionary<string, StockEntry>();
        var slots = Slots(center, range, true);
        drawers = slots.Select(s => s.Drawer).Distinct().Count();
        freeSlots = 0;
        foreach (var s in slots)
        {
            if (s.IsFree) { freeSlots++; continue; }
            int count = s.Count;
            if (count <= 0) continue;
            var prefab = s.Item;
            var data = s.Data;
            // Entries keyed by prefab + data variant: a drawer holding two subtypes of the
            // same prefab still shows one row per variant.
            var key = prefab + "\n" + data;
            // Unknown prefabs are skipped entirely and do not count toward a row.
            if (!map.TryGetValue(key, out var entry))
            {
                var drop = ItemInfo.Get(prefab);
                if (drop == null) continue;
                entry = new StockEntry { Prefab = prefab, Data = data, Drop = drop, LocalName = ItemInfo.Localize(drop.m_itemData.m_shared.m_name) };
                map[key] = entry;
            }
            entry.Count += count;
            entry.Compartments++;
        }
        return map.Values.OrderBy(e => e.LocalName, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    // ------------------------------------------------------------- withdraw / deposit

    /// <summary>Takes up to <paramref name="amount"/> of an item type around a point into the
    /// player's inventory. Returns how much was taken.</summary>
    internal static int Withdraw(string prefab, string data, int amount, Vector3 center, float range)
    {
        int taken = 0;
        string cleanPrefab = ItemInfo.CleanPrefabName(prefab);
        // Emptiest compartments are drained first, freeing them sooner.
        foreach (var slot in Slots(center, range, true).Where(s => s.Holds(cleanPrefab, data) && s.Count > 0).OrderBy(s => s.Count))
        {
            if (taken >= amount) break;
            taken += slot.Drawer.RequestRemove(slot.Slot, amount - taken, Delivery.Inventory);
        }
        return taken;
    }

    /// <summary>Putting into the network: same-type compartments first (fullest first),
    /// then optionally free ones. Overflow is delivered per <paramref name="overflow"/>.</summary>
    internal static int Deposit(string prefab, string data, int amount, Vector3 center, float range,
        bool useFree, Delivery overflow)
    {
        string cleanPrefab = ItemInfo.CleanPrefabName(prefab);
        var slots = Slots(center, range, true);
        int added = 0;
        // Fullest same-type compartments are filled first so stock concentrates; free compartments
        // only take the rest when useFree is set.
        foreach (var slot in slots.Where(s => s.Holds(cleanPrefab, data)).OrderByDescending(s => s.Count))
        {
            if (added >= amount) return added;
            added += slot.Drawer.RequestAdd(slot.Slot, cleanPrefab, data, amount - added, overflow);
        }
        if (useFree)
            foreach (var slot in slots.Where(s => s.IsFree))
            {
                if (added >= amount) break;
                added += slot.Drawer.RequestAdd(slot.Slot, cleanPrefab, data, amount - added, overflow);
            }
        return added;
    }

    // ---------------- item stands: consume / free up stock beside a structure ----------------

    /// <summary>Stock matching the item (shared name or exact prefab) around a point, minus a
    /// reserve that stays.</summary>
    internal static int AvailableWithReserve(string sharedName, string prefabName, int reserve, Vector3 center, float range)
    {
        int available = 0;
        string cleanPrefab = ItemInfo.CleanPrefabName(prefabName);
        foreach (var slot in Slots(center, range, true))
        {
            if (slot.Count <= 0) continue;
            var held = ItemInfo.CleanPrefabName(slot.Item);
            if (string.Equals(held, cleanPrefab, StringComparison.OrdinalIgnoreCase)
                || (!string.IsNullOrEmpty(sharedName) && ItemInfo.SharedName(held) == sharedName))
                available += slot.Count;
        }
        // Reserve is subtracted from the total, never below 0; e.g. 12 stocked with reserve 5
        // gives 7.
        return Mathf.Max(0, available - reserve);
    }

    /// <summary>Consume up to <paramref name="amount"/> of the item (shared name or exact
    /// prefab) around a point. Only stock above <paramref name="reserve"/> is taken; the taken
    /// items are discarded.</summary>
    internal static int TakeWithReserve(string sharedName, string prefabName, int amount, int reserve, Vector3 center, float range)
    {
        if (amount <= 0) return 0;
        var slots = new List<SlotRef>();
        int total = 0;
        string cleanPrefab = ItemInfo.CleanPrefabName(prefabName);
        foreach (var slot in Slots(center, range, true))
        {
            if (slot.Count <= 0) continue;
            var held = ItemInfo.CleanPrefabName(slot.Item);
            if (string.Equals(held, cleanPrefab, StringComparison.OrdinalIgnoreCase)
                || (!string.IsNullOrEmpty(sharedName) && ItemInfo.SharedName(held) == sharedName))
            {
                slots.Add(slot);
                total += slot.Count;
            }
        }
        // Only stock above the reserve is taken; e.g. total 12, reserve 5, amount 10 takes 7.
        int reachable = Mathf.Max(0, total - reserve);
        int want = Mathf.Min(amount, reachable);
        if (want <= 0) return 0;
        int taken = 0;
        // Emptiest compartments first, as in Withdraw.
        foreach (var slot in slots.OrderBy(s => s.Count))
        {
            if (taken >= want) break;
            int ask = want - taken;
            taken += slot.Drawer.RequestRemove(slot.Slot, ask, Delivery.Discard);
        }
        return taken;
    }

    /// <summary>True if some compartment around the point already holds the product and none
    /// of those compartments has room for it.</summary>
    internal static bool OutputDrawerIsFull(string outputPrefab, Vector3 center, float range)
    {
        if (string.IsNullOrEmpty(outputPrefab)) return false;
        string clean = ItemInfo.CleanPrefabName(outputPrefab);
        bool found = false;
        int room = 0;
        foreach (var slot in Slots(center, range, true))
            if (slot.Holds(clean, null))
            {
                found = true;
                room += slot.Drawer.RoomFor(slot.Slot, clean, null);
            }
        // With no compartment holding the product this is false, so free compartments are not
        // considered full.
        return found && room <= 0;
    }
}
