// Stand-in for the game's CookingStation (cooking rack, iron grill). Not the real game; the plainest form: each slot
// keeps an item prefab name and its cooking time in the ZDO ("slot{i}", "slot{i}_time"); raw items come in through the
// station's own "RPC_AddItem" (prefab name), the owner cooks them over time into the conversion's product, and a
// use on a station with a done item takes it off ("RPC_RemoveDoneItem", dropped beside the station).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    public Skills.SkillType m_skill = Skills.SkillType.Cooking;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public Transform[] m_slots = new Transform[0];

    [NonSerialized] private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<string, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_RemoveDoneItem", RPC_RemoveDoneItem);
    }

    private void Update()
    {
        // Slots cook whenever the owner's station updates. The game's cooking stations need a lit
        // fire beneath them to cook.
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        for (int i = 0; i < m_slots.Length; i++)
        {
            ItemConversion conversion = GetConversion(GetSlot(i));
            if (conversion == null) continue;
            float cooked = m_nview.GetZDO().GetFloat(TimeKey(i), 0f) + Time.deltaTime;
            // A done item stays done here indefinitely. In the game, an item left too long burns
            // into the station's overcooked item.
            if (cooked >= conversion.m_cookTime) SetSlot(i, conversion.m_to.gameObject.name, 0f);
            else SetSlot(i, GetSlot(i), cooked);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnInteract(Humanoid user)
    {
        if (HaveDoneItem())
        {
            m_nview.InvokeRPC("RPC_RemoveDoneItem");
            return true;
        }
        ItemDrop.ItemData item = FindCookableItem(user.GetInventory());
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_nocookitems");
            return false;
        }
        if (IsStationFull())
        {
            user.Message(MessageHud.MessageType.Center, "$msg_nocookroom");
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddItem", GetConversion(item).m_from.gameObject.name, false);
        return true;
    }

    private void RPC_AddItem(long sender, string itemName, bool unused)
    {
        if (!m_nview.IsOwner() || !IsItemAllowed(itemName)) return;
        int slot = GetFreeSlot();
        if (slot >= 0) SetSlot(slot, itemName, 0f);
    }

    private void RPC_RemoveDoneItem(long sender)
    {
        if (!m_nview.IsOwner()) return;
        for (int i = 0; i < m_slots.Length; i++)
        {
            ItemConversion done = DoneConversion(i);
            if (done == null) continue;
            SetSlot(i, "", 0f);
            ItemDrop.ItemData item = done.m_to.m_itemData.Clone();
            item.m_dropPrefab = done.m_to.gameObject;
            ItemDrop.DropItem(item, 1, m_slots[i].position + Vector3.up, Quaternion.identity);
            return;
        }
    }

    private bool HaveDoneItem()
    {
        for (int i = 0; i < m_slots.Length; i++)
            if (DoneConversion(i) != null) return true;
        return false;
    }

    // The conversion whose product the slot holds (null: empty or still raw).
    private ItemConversion DoneConversion(int slot) =>
        m_conversion.Find(c => c.m_to != null && c.m_to.gameObject.name == GetSlot(slot));

    private bool IsStationFull() => GetFreeSlot() < 0;

    private int GetFreeSlot()
    {
        for (int i = 0; i < m_slots.Length; i++)
            if (GetSlot(i) == "") return i;
        return -1;
    }

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion conversion in m_conversion)
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                if (conversion.m_from != null && item.m_shared.m_name == conversion.m_from.m_itemData.m_shared.m_name) return item;
        return null;
    }

    private bool IsItemAllowed(ItemDrop.ItemData item) => GetConversion(item) != null;

    private bool IsItemAllowed(string itemName) => GetConversion(itemName) != null;

    private ItemConversion GetConversion(ItemDrop.ItemData item) =>
        m_conversion.Find(c => c.m_from != null && c.m_from.m_itemData.m_shared.m_name == item.m_shared.m_name);

    private ItemConversion GetConversion(string itemName) =>
        itemName == "" ? null : m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == itemName);

    private string GetSlot(int slot) => m_nview.GetZDO().GetString(("slot" + slot).GetStableHashCode());

    private static int TimeKey(int slot) => ("slot" + slot + "_time").GetStableHashCode();

    private void SetSlot(int slot, string itemName, float cookedTime)
    {
        m_nview.GetZDO().Set(("slot" + slot).GetStableHashCode(), itemName);
        m_nview.GetZDO().Set(TimeKey(slot), cookedTime);
    }
}
