/*
 * Resolves items between prefab names, shared names and ObjectDB entries, and decides which items
 * may go into drawers. Custom item data is encoded as a string key so that stacks can be grouped
 * by it, and decoded again when new stacks are built. It also measures how much of an item an
 * inventory can take, adds amounts as stacks, and formats counts for labels. Prefab lookups are
 * cached per ObjectDB instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers
{
    internal static class ItemInfo
    {
        private static readonly Dictionary<string, ItemDrop> Cache = new Dictionary<string, ItemDrop>();
        private static ObjectDB _cachedFor;

        /// <summary>
        /// Strips Unity's "(Clone)" marker and surrounding spaces, so "Wood(Clone)" becomes "Wood";
        /// null or empty gives an empty string.
        /// </summary>
        internal static string CleanPrefabName(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            return name.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// Tries the item's drop prefab first, then ObjectDB by shared name, then a scan of all
        /// item prefabs for the same shared name; returns an empty string when none match.
        /// </summary>
        internal static string GetPrefabName(ItemDrop.ItemData item)
        {
            if (item == null) return string.Empty;
            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
                return CleanPrefabName(item.m_dropPrefab.name);

            if (ObjectDB.instance != null && item.m_shared != null)
            {
                GameObject byToken = ObjectDB.instance.GetItemPrefab(item.m_shared.m_name);
                if (byToken != null) return CleanPrefabName(byToken.name);

                foreach (GameObject p in ObjectDB.instance.m_items)
                {
                    if (p == null) continue;
                    ItemDrop drop = p.GetComponent<ItemDrop>();
                    if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null &&
                        drop.m_itemData.m_shared.m_name == item.m_shared.m_name)
                        return CleanPrefabName(p.name);
                }
            }
            return string.Empty;
        }

        internal static ItemDrop Get(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName) || ObjectDB.instance == null) return null;
            string key = CleanPrefabName(prefabName);

            // The cache is emptied whenever ObjectDB is a different instance, so entries never
            // outlive the database they came from.
            if (_cachedFor != ObjectDB.instance)
            {
                Cache.Clear();
                _cachedFor = ObjectDB.instance;
            }

            // Lookups fall back to scanning for a matching prefab or shared name, and misses are
            // cached as null, so a failed name is not scanned again until ObjectDB changes.
            if (!Cache.TryGetValue(key, out ItemDrop result))
            {
                result = ObjectDB.instance.GetItemPrefab(key)?.GetComponent<ItemDrop>();
                if (result == null)
                {
                    foreach (GameObject p in ObjectDB.instance.m_items)
                    {
                        if (p == null) continue;
                        if (p.name == key || p.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name == key)
                        {
                            result = p.GetComponent<ItemDrop>();
                            break;
                        }
                    }
                }
                Cache[key] = result;
            }
            return result;
        }

        internal static string SharedName(string prefabName)
        {
            return Get(prefabName)?.m_itemData?.m_shared?.m_name;
        }

        /// <summary>
        /// Storable items are stackable beyond one, not quest items, not equipped, not blacklisted
        /// by prefab name, and resolvable to an ItemDrop.
        /// </summary>
        internal static bool CanStore(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            string prefab = GetPrefabName(item);
            if (string.IsNullOrEmpty(prefab)) return false;
            if (item.m_shared.m_maxStackSize <= 1) return false;
            if (item.m_shared.m_questItem) return false;
            if (item.m_equipped) return false;
            if (ModConfig.IsBlacklisted(prefab)) return false;
            return Get(prefab) != null;
        }

        /// <summary>
        /// Empty values are dropped and keys sorted ordinally, so the same data gives the same key
        /// whatever its insertion order. The key is the base64 of a count followed by key/value
        /// strings, and is empty when there is no data.
        /// </summary>
        internal static string DataKey(ItemDrop.ItemData item)
        {
            List<KeyValuePair<string, string>> pairs = item?.m_customData?.Where(p => !string.IsNullOrEmpty(p.Value))
                                                         .OrderBy(p => p.Key, StringComparer.Ordinal)
                                                         .ToList();
            if (pairs == null || pairs.Count == 0) return string.Empty;
            ZPackage package = new ZPackage();
            package.Write(pairs.Count);
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                package.Write(pair.Key);
                package.Write(pair.Value);
            }
            return package.GetBase64();
        }

        /// <summary>
        /// Reverses DataKey; an empty key gives an empty dictionary, and on bad input a warning is
        /// logged and the pairs read before the failure are returned.
        /// </summary>
        internal static Dictionary<string, string> ReadData(string key)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(key)) return data;
            try
            {
                ZPackage package = new ZPackage(key);
                int count = package.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    string k = package.ReadString();
                    data[k] = package.ReadString();
                }
            }
            catch (Exception exc)
            {
                ArcadeDrawersPlugin.Log.LogWarning($"Unreadable custom data in a drawer: {exc.Message}");
            }
            return data;
        }

        /// <summary>
        /// Builds a fresh stack from the prefab's item data at quality 1 and the current world
        /// level, with custom data decoded from the key.
        /// </summary>
        internal static ItemDrop.ItemData NewStack(ItemDrop drop, int amount, string data)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = drop.gameObject;
            item.m_stack = amount;
            item.m_quality = 1;
            item.m_worldLevel = (byte)Game.m_worldLevel;
            item.m_customData = ReadData(data);
            return item;
        }

        /// <summary>
        /// Counts grid cells with no item in them.
        /// </summary>
        internal static int GetActualEmptySlots(Inventory inventory)
        {
            if (inventory == null) return 0;
            int empty = 0;
            int width = inventory.GetWidth();
            int height = inventory.GetHeight();
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    if (inventory.GetItemAt(x, y) == null)
                        empty++;
                }
            }
            return empty;
        }

        /// <summary>
        /// Sums the room left in quality-1 stacks of the same shared name: max 50 with stacks of 30
        /// and 45 gives 20 + 5 = 25. A stack is skipped for data only when both keys are non-empty
        /// and differ, so stacks without custom data always count.
        /// </summary>
        internal static int GetFreeStackSpace(Inventory inventory, ItemDrop drop, string data = null)
        {
            if (inventory == null || drop?.m_itemData?.m_shared == null) return 0;
            string name = drop.m_itemData.m_shared.m_name;
            if (string.IsNullOrEmpty(name)) return 0;
            int max = drop.m_itemData.m_shared.m_maxStackSize;
            if (max <= 1) return 0;

            int free = 0;
            foreach (ItemDrop.ItemData i in inventory.GetAllItems())
            {
                if (i?.m_shared == null) continue;
                if (i.m_shared.m_name != name) continue;
                if (i.m_quality != 1) continue;
                if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(DataKey(i)) && DataKey(i) != data) continue;
                int left = max - i.m_stack;
                if (left > 0) free += left;
            }
            return free;
        }

        /// <summary>
        /// Partial-stack room plus a full stack per empty cell: 25 free and 2 empty cells at max 50
        /// give 125.
        /// </summary>
        internal static int Room(Inventory inventory, ItemDrop drop, string data = null)
        {
            if (inventory == null || drop?.m_itemData?.m_shared == null) return 0;
            int partial = GetFreeStackSpace(inventory, drop, data);
            int empty = GetActualEmptySlots(inventory);
            int max = drop.m_itemData.m_shared.m_maxStackSize;
            return partial + empty * max;
        }

        /// <summary>
        /// Adds the amount in stacks of at most the stack size (120 at max 50 goes in as 50, 50,
        /// 20), stops at the first refused stack, and returns how many were added.
        /// </summary>
        internal static int Give(Inventory inventory, ItemDrop drop, int amount, string data)
        {
            if (inventory == null || drop?.m_itemData?.m_shared == null || amount <= 0) return 0;
            int max = drop.m_itemData.m_shared.m_maxStackSize;
            int given = 0;
            while (amount > 0)
            {
                int step = Mathf.Min(amount, max);
                if (!inventory.AddItem(NewStack(drop, step, data)))
                {
                    ArcadeDrawersPlugin.Log.LogWarning($"Could not add {step} {drop.name} to the inventory.");
                    break;
                }
                amount -= step;
                given += step;
            }
            return given;
        }

        /// <summary>
        /// Matches by prefab name, case-insensitively, or by shared name, and by the same data
        /// unless data is null.
        /// </summary>
        internal static List<ItemDrop.ItemData> Matching(Inventory inventory, string prefabName, string data)
        {
            string cleanTarget = CleanPrefabName(prefabName);
            string targetShared = SharedName(cleanTarget);
            // A null data matches any data, while an empty string matches only items without
            // custom data.
            return inventory.GetAllItems().Where(i => CanStore(i) && (data == null || DataKey(i) == data)
                && (string.Equals(CleanPrefabName(GetPrefabName(i)), cleanTarget, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrEmpty(targetShared) && i.m_shared != null && i.m_shared.m_name == targetShared)))
                .ToList();
        }

        internal static string Localize(string text)
        {
            if (Localization.instance == null) return text;
            return Localization.instance.Localize(text);
        }

        /// <summary>
        /// Below 10000 the count is shown whole; 12345 shows "12.3k", 123456 shows "123k" and
        /// 2500000 shows "2.5M".
        /// </summary>
        internal static string ShortCount(int count)
        {
            if (count < 10000) return count.ToString();
            if (count < 1000000) return (count / 1000f).ToString(count < 100000 ? "0.#" : "0") + "k";
            return (count / 1000000f).ToString("0.#") + "M";
        }
    }
}
