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
    internal static List<SlotRef> Slots(Vector3 Center, float Range, bool Accessible)
    {
        // Slots are ordered nearest drawer first, then by slot index within each drawer. The range
        // check compares squared distances.
        var List = new List<SlotRef>();
        float RangeSq = Range * Range;
        foreach (Drawer Drawer in Drawer.All
                                    .Where(d => d != null && d.IsValid)
                                    .Select(d => (Drawer: d, Distance: (d.transform.position - Center).sqrMagnitude))
                                    .Where(t => t.Distance <= RangeSq)
                                    .OrderBy(t => t.Distance)
                                    .Select(t => t.Drawer))
        {
            // When Accessible is set, drawers inside a private area the player cannot open are
            // skipped.
            if (Accessible && !PrivateArea.CheckAccess(Drawer.transform.position, 0f,
                    false, false))
                continue;
            for (int I = 0; I < Drawer.Slots; I++) List.Add(new SlotRef(Drawer, I));
        }
        return List;
    }

    private static readonly Dictionary<string, int> CraftCounts = new Dictionary<string, int>();
    private static int _craftFrame = -1;
    private static int _craftVersion = -1;

    /// <summary>Count for the craft menu/container: exactly what can be withdrawn.</summary>
    internal static int CraftCount(string name)
    {
        Player Player = Player.m_localPlayer;
        if (Player == null || string.IsNullOrEmpty(name) || !ModConfig.CraftFromDrawers.Value)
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
            foreach (SlotRef Slot in Slots(Player.transform.position, ModConfig.CraftRange.Value, true))
            {
                int Count = Slot.Count;
                if (Count <= 0 || string.IsNullOrEmpty(Slot.Item)) continue;
                string Shared = ItemInfo.SharedName(Slot.Item);
                string Clean = ItemInfo.CleanPrefabName(Slot.Item);
                // Each stack is added under its shared name, its clean prefab name and its raw
                // stored name. A name that equals one already used for this slot is added only
                // once, so lookups by any of them find the stack without double counting.
                if (!string.IsNullOrEmpty(Shared))
                    CraftCounts[Shared] = CraftCounts.TryGetValue(Shared, out int S) ? S + Count : Count;
                if (!string.IsNullOrEmpty(Clean) && Clean != Shared)
                    CraftCounts[Clean] = CraftCounts.TryGetValue(Clean, out int C) ? C + Count : Count;
                if (!string.IsNullOrEmpty(Slot.Item) && Slot.Item != Clean && Slot.Item != Shared)
                    CraftCounts[Slot.Item] = CraftCounts.TryGetValue(Slot.Item, out int R) ? R + Count : Count;
            }
        }
        // The lookup order is the name as given, then its clean form, then the clean form's shared
        // name.
        if (CraftCounts.TryGetValue(name, out int Hit)) return Hit;
        // Drawers hold clean names, so a clone name still counts its clean bank.
        string Normalized = ItemInfo.CleanPrefabName(name);
        if (CraftCounts.TryGetValue(Normalized, out Hit)) return Hit;
        string Alias = ItemInfo.SharedName(Normalized);
        if (!string.IsNullOrEmpty(Alias) && CraftCounts.TryGetValue(Alias, out Hit)) return Hit;
        return 0;
    }

    /// <summary>Actually takes the ingredients at the end of the recipe.</summary>
    internal static int TakeForCraft(string name, int amount)
    {
        Player Player = Player.m_localPlayer;
        // The CraftFromDrawers setting is not checked here. The result can be less than amount
        // when the network runs short.
        if (Player == null || amount <= 0 || string.IsNullOrEmpty(name)) return 0;
        // The same normalisation CraftCount above uses to display the same bank.
        string Clean = ItemInfo.CleanPrefabName(name);
        string Alias = ItemInfo.SharedName(Clean);
        int Taken = 0;
        foreach (SlotRef Slot
                 in Slots(Player.transform.position, ModConfig.CraftRange.Value, true))
        {
            if (Taken >= amount) break;
            if (Slot.Count <= 0 || string.IsNullOrEmpty(Slot.Item)) continue;
            string SlotClean = ItemInfo.CleanPrefabName(Slot.Item);
            string SlotAlias = ItemInfo.SharedName(SlotClean);
            // An exact prefab match is the normal case; a shared-name match
            // lets the craft run from a drawer holding another variant of the
            // same item.
            bool Match = string.Equals(SlotClean, Clean,
                StringComparison.OrdinalIgnoreCase)
                || string.Equals(Slot.Item, name, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(SlotAlias) && SlotAlias == name
                || !string.IsNullOrEmpty(Alias) && SlotAlias == Alias
                || !string.IsNullOrEmpty(Alias) && string.Equals(SlotClean, Alias,
                    StringComparison.OrdinalIgnoreCase);
            // RequestRemove returns how many it actually removed. The loop asks only for the
            // remainder and drains the nearest drawers first.
            if (Match) Taken += Slot.Drawer.RequestRemove(Slot.Slot, amount - Taken, Delivery.Discard);
        }
        return Taken;
    }

    /// <summary>Grouped stock overview for crafting stations.</summary>
    internal static List<StockEntry> Stock(Vector3 Center, float Range,
        out int Drawers, out int FreeSlots)
    {
        var Result = new Dictionary<string, StockEntry>();
        List<SlotRef> All = Slots(Center, Range, true);
        // This counts distinct drawers, including those whose slots are all free.
        Drawers = All.Select(s => s.Drawer).Distinct().Count();
        FreeSlots = 0;
        foreach (SlotRef S in All)
        {
            if (S.IsFree) { FreeSlots++; continue; }
            int Count = S.Count;
            if (Count <= 0) continue;
            string Prefab = S.Item, Data = S.Data;
            // The key combines prefab and data, so the same prefab with different data gets
            // separate rows.
            string Key = Prefab + "\n" + Data;
            if (!Result.TryGetValue(Key, out StockEntry Entry))
            {
                ItemDrop Drop = ItemInfo.Get(Prefab);
                // Stacks whose prefab cannot be resolved are left out of the overview.
                if (Drop == null) continue;
                Result[Key] = Entry = new StockEntry
                {
                    Prefab = Prefab, Data = Data, Drop = Drop,
                    LocalName = ItemInfo.Localize(Drop.m_itemData.m_shared.m_name)
                };
            }
            Entry.Count += Count;
            Entry.Compartments++;
        }
        return Result.Values.OrderBy(e => e.LocalName, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Takes out up to <paramref name="Amount"/> of an item, respecting the
    /// room left in the inventory.
    /// </summary>
    internal static int Withdraw(string Prefab, string Data, int Amount, Vector3 Center, float Range)
    {
        if (Amount <= 0) return 0;
        // Withdraw must match the clean prefab - otherwise Inventory.AddItem with the
        // clone would find nothing.
        string CleanPrefab = ItemInfo.CleanPrefabName(Prefab);
        ItemDrop Drop = ItemInfo.Get(CleanPrefab);
        if (Drop == null) return 0;
        Player Player = Player.m_localPlayer;
        if (Player != null)
        {
            // Without a local player there is no inventory cap. With one, a full inventory shows a
            // message and takes nothing.
            int Room = ItemInfo.Room(Player.GetInventory(), Drop, Data);
            if (Room <= 0)
            {
                Player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return 0;
            }
            Amount = Mathf.Min(Amount, Room);
        }
        int Taken = 0;
        // Smallest stacks go first, so partly used slots are emptied before full ones.
        foreach (SlotRef Slot in Slots(Center, Range, true)
                                     .Where(s => s.Holds(CleanPrefab, Data) && s.Count > 0)
                                     .OrderBy(s => s.Count))
        {
            if (Taken >= Amount) break;
            Taken += Slot.Drawer.RequestRemove(Slot.Slot, Amount - Taken, Delivery.Inventory);
        }
        return Taken;
    }

    /// <summary>
    /// Deposits up to <paramref name="Amount"/> of an item into the network.
    /// Overflow goes where <paramref name="Overflow"/> says.
    /// Returns the amount that went in.
    /// </summary>
    internal static int Deposit(string Prefab, string Data, int Amount,
        Vector3 Center, float Range, bool UseFree, Delivery Overflow)
    {
        List<SlotRef> All = Slots(Center, Range, true);
        int Done = 0;
        // Prefab names are stored clean so the matching is 1:1.
        string CleanPrefab = ItemInfo.CleanPrefabName(Prefab);
        // Deposits go to the fullest matching slots first. Free slots are used only when UseFree
        // is set. The return value can be less than Amount.
        foreach (SlotRef Slot in All.Where(s => s.Holds(CleanPrefab, Data))
                                    .OrderByDescending(s => s.Count))
        {
            if (Done >= Amount) return Done;
            Done += Slot.Drawer.RequestAdd(Slot.Slot, CleanPrefab, Data,
                Amount - Done, Overflow);
        }
        if (UseFree)
        {
            foreach (SlotRef Slot in All.Where(s => s.IsFree))
            {
                if (Done >= Amount) break;
                Done += Slot.Drawer.RequestAdd(Slot.Slot, CleanPrefab, Data,
                    Amount - Done, Overflow);
            }
        }
        return Done;
    }

    /// <summary>
    /// Amount freely usable at crafting stations: total minus what stays
    /// deposited in the drawers.
    /// </summary>
    internal static int AvailableWithReserve(string SharedName, string PrefabName,
        int Reserve, Vector3 Center, float Range)
    {
        // The reserve stays in the drawers. For example, a total of 120 with a reserve of 50
        // leaves 70, and the result is never negative.
        int Total = 0;
        string Clean = ItemInfo.CleanPrefabName(PrefabName);
        foreach (SlotRef Slot in Slots(Center, Range, true))
        {
            if (Slot.Count <= 0) continue;
            string ClAlias = ItemInfo.CleanPrefabName(Slot.Item);
            if (string.Equals(ClAlias, Clean, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(SharedName) && ItemInfo.SharedName(ClAlias) == SharedName)
                Total += Slot.Count;
        }
        return Mathf.Max(0, Total - Reserve);
    }

    internal static int TakeWithReserve(string SharedName, string PrefabName,
        int Amount, int Reserve, Vector3 Center, float Range)
    {
        if (Amount <= 0) return 0;
        var Matches = new List<SlotRef>();
        int Total = 0;
        string Clean2 = ItemInfo.CleanPrefabName(PrefabName);
        foreach (SlotRef Slot in Slots(Center, Range, true))
        {
            if (Slot.Count <= 0) continue;
            string ClAlias2 = ItemInfo.CleanPrefabName(Slot.Item);
            if (string.Equals(ClAlias2, Clean2, StringComparison.OrdinalIgnoreCase)
                || !string.IsNullOrEmpty(SharedName) && ItemInfo.SharedName(ClAlias2) == SharedName)
            {
                Matches.Add(Slot);
                Total += Slot.Count;
            }
        }
        // Withdrawal happens only after every match is counted, so the reserve applies to the
        // network total. For example, slots of 30 and 90 with a reserve of 50 and an amount of 100
        // take 30, then 40.
        int Usable = Mathf.Max(0, Total - Reserve);
        int Wanted = Mathf.Min(Amount, Usable);
        if (Wanted <= 0) return 0;
        int Taken = 0;
        foreach (SlotRef Slot in Matches.OrderBy(s => s.Count))
        {
            if (Taken >= Wanted) break;
            int Remain = Wanted - Taken;
            Taken += Slot.Drawer.RequestRemove(Slot.Slot, Remain, Delivery.Discard);
        }
        return Taken;
    }

    /// <summary>True when the network has an output drawer for the result that is completely full.</summary>
    internal static bool OutputDrawerIsFull(string OutputPrefab, Vector3 Center, float Range)
    {
        if (string.IsNullOrEmpty(OutputPrefab)) return false;
        string Clean = ItemInfo.CleanPrefabName(OutputPrefab);
        bool Found = false;
        int Room = 0;
        foreach (SlotRef Slot in Slots(Center, Range, true))
        {
            if (!Slot.Holds(Clean, null)) continue;
            Found = true;
            Room += Slot.Drawer.RoomFor(Slot.Slot, Clean, null);
        }
        // With no drawer holding the output, the result is false. Room is summed over all matching
        // slots, so the network counts as full only when none of them can take more.
        return Found && Room <= 0;
    }
}
