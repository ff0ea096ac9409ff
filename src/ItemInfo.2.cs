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
        /// Strips the "(Clone)" suffix that instantiated objects carry, so clones match their
        /// prefab name.
        /// </summary>
        internal static string CleanPrefabName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            return name.Replace("(Clone)", "").Trim();
        }

        // Prefers m_dropPrefab and falls back to a lookup in the ObjectDB by the shared name.
        internal static string GetPrefabName(ItemDrop.ItemData item)
        {
            if (item == null)
                return string.Empty;

            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
                return CleanPrefabName(item.m_dropPrefab.name);

            if (ObjectDB.instance != null && item.m_shared != null)
            {
                GameObject byName = ObjectDB.instance.GetItemPrefab(item.m_shared.m_name);
                if (byName != null)
                    return CleanPrefabName(byName.name);

                // Fallback scan for items whose shared name is not a registered prefab name; the
                // first prefab with that shared name wins.
                foreach (GameObject go in ObjectDB.instance.m_items)
                {
                    if (go == null) continue;
                    ItemDrop drop = go.GetComponent<ItemDrop>();
                    if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null &&
                        drop.m_itemData.m_shared.m_name == item.m_shared.m_name)
                        return CleanPrefabName(go.name);
                }
            }

            return string.Empty;
        }

        // Looks up by prefab name or by shared name, cached per ObjectDB instance.
        internal static ItemDrop Get(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName) || ObjectDB.instance == null)
                return null;

            string clean = CleanPrefabName(prefabName);

            // A new ObjectDB, as after loading another world, invalidates every cached prefab, so
            // the cache is dropped.
            if (_cachedFor != ObjectDB.instance)
            {
                Cache.Clear();
                _cachedFor = ObjectDB.instance;
            }

            ItemDrop drop;
            if (Cache.TryGetValue(clean, out drop))
                return drop;

            drop = ObjectDB.instance.GetItemPrefab(clean)?.GetComponent<ItemDrop>();
            if (drop == null)
            {
                foreach (GameObject go in ObjectDB.instance.m_items)
                {
                    if (go == null) continue;
                    if (go.name == clean || go.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name == clean)
                    {
                        drop = go.GetComponent<ItemDrop>();
                        break;
                    }
                }
            }

            // Misses are cached as null too, so an unknown name is not scanned again for the same
            // ObjectDB.
            Cache[clean] = drop;
            return drop;
        }

        internal static string SharedName(string prefabName)
        {
            return Get(prefabName)?.m_itemData?.m_shared?.m_name;
        }

        internal static bool CanStore(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
                return false;

            string prefab = GetPrefabName(item);
            if (string.IsNullOrEmpty(prefab))
                return false;

            // Only stackable items that are neither quest items, equipped nor blacklisted and that
            // resolve back to a prefab may be stored.
            return item.m_shared.m_maxStackSize > 1 &&
                   !item.m_shared.m_questItem &&
                   !item.m_equipped &&
                   !ModConfig.IsBlacklisted(prefab) &&
                   Get(prefab) != null;
        }

        // Custom data goes along because made items still differ and must not merge.
        internal static string DataKey(ItemDrop.ItemData item)
        {
            // Empty values are dropped and keys sorted ordinally, so equal data always gives the
            // same key string regardless of insertion order.
            List<KeyValuePair<string, string>> data = item?.m_customData
                ?.Where(p => !string.IsNullOrEmpty(p.Value))
                ?.OrderBy(p => p.Key, System.StringComparer.Ordinal)
                ?.ToList();

            // Items without data share the empty key, so plain stacks of one prefab merge.
            if (data == null || data.Count == 0)
                return string.Empty;

            ZPackage pkg = new ZPackage();
            pkg.Write(data.Count);
            foreach (KeyValuePair<string, string> pair in data)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
            return pkg.GetBase64();
        }

        internal static Dictionary<string, string> ReadData(string key)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(key))
                return data;

            try
            {
                // The key is the base64 written by DataKey: a count, then key and value strings in
                // turn.
                ZPackage pkg = new ZPackage(key);
                int count = pkg.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    string k = pkg.ReadString();
                    data[k] = pkg.ReadString();
                }
            }
            catch (Exception ex)
            {
                ArcadeDrawersPlugin.Log.LogWarning("Unreadable custom data in a drawer: " + ex.Message);
            }
            return data;
        }

        internal static ItemDrop.ItemData NewStack(ItemDrop drop, int amount, string data)
        {
            // Starts from a clone of the prefab data, so the new stack never shares state with the
            // prefab.
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = drop.gameObject;
            item.m_stack = amount;
            item.m_quality = 1;
            item.m_worldLevel = (byte)Game.m_worldLevel;
            item.m_customData = ReadData(data);
            return item;
        }

        internal static int Room(Inventory inventory, ItemDrop drop)
        {
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            // Free space in partial stacks plus full stacks for each empty slot, e.g. 30 free in
            // stacks and 2 empty slots of 50 gives 130.
            return inventory.FindFreeStackSpace(shared.m_name, Game.m_worldLevel) +
                   inventory.GetEmptySlots() * shared.m_maxStackSize;
        }

        internal static void Give(Inventory inventory, ItemDrop drop, int amount, string data)
        {
            int maxStack = drop.m_itemData.m_shared.m_maxStackSize;
            while (amount > 0)
            {
                // Hands out at most one full stack per call, e.g. 120 with a maximum of 50 gives
                // 50, 50 and 20.
                int give = Mathf.Min(amount, maxStack);
                if (!inventory.AddItem(NewStack(drop, give, data)))
                {
                    ArcadeDrawersPlugin.Log.LogWarning($"Could not add {give} {drop.name} to the inventory.");
                    return;
                }
                amount -= give;
            }
        }

        // Matches on the prefab name or on the shared name of the target prefab.
        internal static List<ItemDrop.ItemData> Matching(Inventory inventory, string prefabName, string data)
        {
            string cleanTarget = CleanPrefabName(prefabName);
            string targetShared = SharedName(cleanTarget);

            // Data is not part of the match here, so stacks with any custom data of that item are
            // returned.
            return inventory.GetAllItems()
                .Where(i => CanStore(i) &&
                    (string.Equals(CleanPrefabName(GetPrefabName(i)), cleanTarget, System.StringComparison.Ordinal) ||
                     (!string.IsNullOrEmpty(targetShared) && i.m_shared != null && i.m_shared.m_name == targetShared)))
                .ToList();
        }

        internal static string Localize(string text)
        {
            if (Localization.instance == null)
                return text;
            return Localization.instance.Localize(text);
        }

        internal static string ShortCount(int count)
        {
            // Below 10000 the exact count is shown; 12345 becomes "12.3k", 123456 "123k" and
            // 2500000 "2.5M".
            if (count < 10000)
                return count.ToString();
            if (count < 1000000)
            {
                float k = count / 1000f;
                return k.ToString(count < 100000 ? "0.#" : "0") + "k";
            }
            float m = count / 1000000f;
            return m.ToString("0.#") + "M";
        }
    }
}
