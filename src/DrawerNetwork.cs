using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>
/// Central access to the drawer network: stock overview, withdrawal, deposits
/// and craft material transfers.
/// </summary>
internal static class DrawerNetwork
{
    /// <summary>
    /// The version is bumped whenever the network changes, so the craft ledger below is rebuilt on
    /// its next read.
    /// </summary>
    private static int _version;

    internal static void Invalidate()
    {
        _version++;
    }

    /// <summary>Every slot reachable from this centre point.</summary>
    internal static List<SlotRef> Slots(Vector3 center, float range, bool accessible)
    {
        // Slots are ordered nearest drawer first, then by slot index within each drawer. The range
        // check compares squared distances.
        var list = new List<SlotRef>();
        float rangeSq = range * range;
        foreach (Drawer drawer in Drawer.All
                                    .Where(d => d != null && d.IsValid)
                                    .Select(d => (Drawer: d, Distance: (d.transform.position - center).sqrMagnitude))
                                    .Where(t => t.Distance <= rangeSq)
                                    .OrderBy(t => t.Distance)
                                    .Select(t => t.Drawer))
        {
            // When accessible is set, drawers inside a private area the player cannot open are
            // skipped.
            if (accessible && !PrivateArea.CheckAccess(drawer.transform.position, 0f,
                    false, false))
                continue;
            for (int i = 0; i < drawer.Slots; i++) list.Add(new SlotRef(drawer, i));
        }
        return list;
    }

    private static readonly Dictionary<string, int> CraftCounts = new Dictionary<string, int>();
    private static int _craftFrame = -1;
    private static int _craftVersion = -1;

    /// <summary>Count for the craft menu/container: exactly what can be withdrawn.</summary>
    internal static int CraftCount(string name)
    {
        Player player = Player.m_localPlayer;
        if (player == null || string.IsNullOrEmpty(name) || !ModConfig.CraftFromDrawers.Value)
            return 0;
        // The ledger is rebuilt once per frame (or when the network changes)
        // and read per row.
        if (_craftFrame != Time.frameCount || _craftVersion != _version)
        {
            _craftFrame = Time.frameCount;
            _craftVersion = _version;
            CraftCounts.Clear();
            // The ledger uses the same range and access rules as TakeForCraft, so the displayed
            // count matches what can be taken.
            foreach (SlotRef slot in Slots(player.transform.position, ModConfig.CraftRange.Value, true))
            {
                int count = slot.Count;
                if (count <= 0 || string.IsNullOrEmpty(slot.Item)) continue;
                string shared = ItemInfo.SharedName(slot.Item);
                string clean = ItemInfo.CleanPrefabName(slot.Item);
                // Each stack is added under its shared name, its clean prefab name and its raw
                // stored name. A name that equals one already used for this slot is added only
                // once, so lookups by any of them find the stack without double counting.
                if (!string.IsNullOrEmpty(shared))
                    CraftCounts[shared] = CraftCounts.TryGetValue(shared, out int sharedCount) ? sharedCount + count : count;
                if (!string.IsNullOrEmpty(clean) && clean != shared)
                    CraftCounts[clean] = CraftCounts.TryGetValue(clean, out int cleanCount) ? cleanCount + count : count;
                if (!string.IsNullOrEmpty(slot.Item) && slot.Item != clean && slot.Item != shared)
                    CraftCounts[slot.Item] = CraftCounts.TryGetValue(slot.Item, out int rawCount) ? rawCount + count : count;
            }
        }
        // The lookup order is the name as given, then its clean form, then the clean form's shared
        // name.
        if (CraftCounts.TryGetValue(name, out int hit)) return hit;
        // Drawers hold clean names, so a clone name still counts its clean bank.
        string normalized = ItemInfo.CleanPrefabName(name);
        if (CraftCounts.TryGetValue(normalized, out hit)) return hit;
        string alias = ItemInfo.SharedName(normalized);
        if (!string.IsNullOrEmpty(alias) && CraftCounts.TryGetValue(alias, out hit)) return hit;
        return 0;
    }

    /// <summary>Actually takes the ingredients at the end of the recipe.</summary>
    internal static int TakeForCraft(string name, int amount)
    {
        Player player = Player.m_localPlayer;
        // The CraftFromDrawers setting is not checked here. The result can be less than amount
        // when the network runs short.
        if (player == null || amount <= 0 || string.IsNullOrEmpty(name)) return 0;
        // The same normalisation CraftCount above uses to display the same bank.
        string clean = ItemInfo.CleanPrefabName(name);
        string alias = ItemInfo.SharedName(clean);
        int taken = 0;
        foreach (SlotRef slot
                 in Slots(player.transform.position, ModConfig.CraftRange.Value, true))
        {
            if (taken >= amount) break;
            if (slot.Count <= 0 || string.IsNullOrEmpty(slot.Item)) continue;
            string slotClean = ItemInfo.CleanPrefabName(slot.Item);
            string slotAlias = ItemInfo.SharedName(slotClean);
            // An exact prefab match is the normal case; a shared-name match
            // lets the craft run from a drawer holding another variant of the
            // same item.
            bool match = string.Equals(slotClean, clean,
                StringComparison.OrdinalIgnoreCase)
                || string.Equals(slot.Item, name, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(slotAlias) && slotAlias == name
                || !string.IsNullOrEmpty(alias) && slotAlias == alias
                || !string.IsNullOrEmpty(alias) && string.Equals(slotClean, alias,
                    StringComparison.OrdinalIgnoreCase);
            // RequestRemove returns how many it actually removed. The loop asks only for the
            // remainder and drains the nearest drawers first.
            if (match) taken += slot.Drawer.RequestRemove(slot.Slot, amount - taken, Delivery.Discard);
        }
        return taken;
    }

    /// <summary>Grouped stock overview for crafting stations.</summary>
    internal static List<StockEntry> Stock(Vector3 center, float range,
        out int drawers, out int freeSlots)
    {
        var result = new Dictionary<string, StockEntry>();
        List<SlotRef> all = Slots(center, range, true);
        // This counts distinct drawers, including those whose slots are all free.
        drawers = all.Select(s => s.Drawer).Distinct().Count();
        freeSlots = 0;
        foreach (SlotRef slot in all)
        {
            if (slot.IsFree) { freeSlots++; continue; }
            int count = slot.Count;
            if (count <= 0) continue;
            string prefab = slot.Item, data = slot.Data;
            // The key combines prefab and data, so the same prefab with different data gets
            // separate rows.
            string key = prefab + "\n" + data;
            if (!result.TryGetValue(key, out StockEntry entry))
            {
                ItemDrop drop = ItemInfo.Get(prefab);
                // Stacks whose prefab cannot be resolved are left out of the overview.
                if (drop == null) continue;
                result[key] = entry = new StockEntry
                {
                    Prefab = prefab, Data = data, Drop = drop,
                    LocalName = ItemInfo.Localize(drop.m_itemData.m_shared.m_name)
                };
            }
            entry.Count += count;
            entry.Compartments++;
        }
        return result.Values.OrderBy(e => e.LocalName, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Takes out up to <paramref name="amount"/> of an item, respecting the
    /// room left in the inventory.
    /// </summary>
    internal static int Withdraw(string prefab, string data, int amount, Vector3 center, float range)
    {
        if (amount <= 0) return 0;
        // Withdraw must match the clean prefab - otherwise Inventory.AddItem with the
        // clone would find nothing.
        string cleanPrefab = ItemInfo.CleanPrefabName(prefab);
        ItemDrop drop = ItemInfo.Get(cleanPrefab);
        if (drop == null) return 0;
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            // Without a local player there is no inventory cap. With one, a full inventory shows a
            // message and takes nothing.
            int room = ItemInfo.Room(player.GetInventory(), drop, data);
            if (room <= 0)
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return 0;
            }
            amount = Mathf.Min(amount, room);
        }
        int taken = 0;
        // Smallest stacks go first, so partly used slots are emptied before full ones.
        foreach (SlotRef slot in Slots(center, range, true)
                                     .Where(s => s.Holds(cleanPrefab, data) && s.Count > 0)
                                     .OrderBy(s => s.Count))
        {
            if (taken >= amount) break;
            taken += slot.Drawer.RequestRemove(slot.Slot, amount - taken, Delivery.Inventory);
        }
        return taken;
    }

    /// <summary>
    /// Deposits up to <paramref name="amount"/> of an item into the network.
    /// Overflow goes where <paramref name="overflow"/> says.
    /// Returns the amount that went in.
    /// </summary>
    internal static int Deposit(string prefab, string data, int amount,
        Vector3 center, float range, bool useFree, Delivery overflow)
    {
        List<SlotRef> all = Slots(center, range, true);
        int done = 0;
        // Prefab names are stored clean so the matching is 1:1.
        string cleanPrefab = ItemInfo.CleanPrefabName(prefab);
        // Deposits go to the fullest matching slots first. Free slots are used only when useFree
        // is set. The return value can be less than amount.
        foreach (SlotRef slot in all.Where(s => s.Holds(cleanPrefab, data))
                                    .OrderByDescending(s => s.Count))
        {
            if (done >= amount) return done;
            done += slot.Drawer.RequestAdd(slot.Slot, cleanPrefab, data,
                amount - done, overflow);
        }
        if (useFree)
        {
            foreach (SlotRef slot in all.Where(s => s.IsFree))
            {
                if (done >= amount) break;
                done += slot.Drawer.RequestAdd(slot.Slot, cleanPrefab, data,
                    amount - done, overflow);
            }
        }
        return done;
    }

    /// <summary>
    /// Amount freely usable at crafting stations: total minus what stays
    /// deposited in the drawers.
    /// </summary>
    internal static int AvailableWithReserve(string sharedName, string prefabName,
        int reserve, Vector3 center, float range)
    {
        // The reserve stays in the drawers. For example, a total of 120 with a reserve of 50
        // leaves 70, and the result is never negative.
        int total = 0;
        string clean = ItemInfo.CleanPrefabName(prefabName);
        foreach (SlotRef slot in Slots(center, range, true))
        {
            if (slot.Count <= 0) continue;
            string slotClean = ItemInfo.CleanPrefabName(slot.Item);
            if (string.Equals(slotClean, clean, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(sharedName) && ItemInfo.SharedName(slotClean) == sharedName)
                total += slot.Count;
        }
        return Mathf.Max(0, total - reserve);
    }

    internal static int TakeWithReserve(string sharedName, string prefabName,
        int amount, int reserve, Vector3 center, float range)
    {
        if (amount <= 0) return 0;
        var matches = new List<SlotRef>();
        int total = 0;
        string clean = ItemInfo.CleanPrefabName(prefabName);
        foreach (SlotRef slot in Slots(center, range, true))
        {
            if (slot.Count <= 0) continue;
            string slotClean = ItemInfo.CleanPrefabName(slot.Item);
            if (string.Equals(slotClean, clean, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(sharedName) && ItemInfo.SharedName(slotClean) == sharedName)
            {
                matches.Add(slot);
                total += slot.Count;
            }
        }
        // Withdrawal happens only after every match is counted, so the reserve applies to the
        // network total. For example, slots of 30 and 90 with a reserve of 50 and an amount of 100
        // take 30, then 40.
        int usable = Mathf.Max(0, total - reserve);
        int wanted = Mathf.Min(amount, usable);
        if (wanted <= 0) return 0;
        int taken = 0;
        foreach (SlotRef slot in matches.OrderBy(s => s.Count))
        {
            if (taken >= wanted) break;
            int remain = wanted - taken;
            taken += slot.Drawer.RequestRemove(slot.Slot, remain, Delivery.Discard);
        }
        return taken;
    }

    /// <summary>True when the network has an output drawer for the result that is completely full.</summary>
    internal static bool OutputDrawerIsFull(string outputPrefab, Vector3 center, float range)
    {
        if (string.IsNullOrEmpty(outputPrefab)) return false;
        string clean = ItemInfo.CleanPrefabName(outputPrefab);
        bool found = false;
        int room = 0;
        foreach (SlotRef slot in Slots(center, range, true))
        {
            if (!slot.Holds(clean, null)) continue;
            found = true;
            room += slot.Drawer.RoomFor(slot.Slot, clean, null);
        }
        // With no drawer holding the output, the result is false. Room is summed over all matching
        // slots, so the network counts as full only when none of them can take more.
        return found && room <= 0;
    }
}
