// Stand-in for the game's Smelter (smelter, blast furnace, charcoal kiln). Not the real game; the plainest form:
// fuel and the ore queue live in the ZDO and are filled only through the smelter's own RPCs; its owner turns one queued
// ore into one product every m_secPerProduct seconds while there is fuel (a kiln, m_maxFuel 0, needs none) and drops
// the product beside the smelter.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    private static readonly int s_queued = "queued".GetStableHashCode();
    private static readonly int s_accTime = "accTime".GetStableHashCode();

    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 1;
    public float m_secPerProduct = 10f;
    public float m_addOreAnimationDuration;
    public GameObject m_enabledObject;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private float m_addedOreTime = -1000f;
    [NonSerialized] private float m_lastUpdateTime = -1f;
    [NonSerialized] private float m_updateTimer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register<string, bool>("RPC_AddOre", RPC_AddOre);
    }

    // The game runs UpdateSmelter once a second on every peer; only the owner's does the work.
    private void Update()
    {
        m_updateTimer += Time.deltaTime;
        if (m_updateTimer < 1f) return;
        m_updateTimer = 0f;
        if (m_nview != null && m_nview.IsValid()) UpdateSmelter();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string fuelName = m_fuelItem.m_itemData.m_shared.m_name;
        if (item != null && item.m_shared.m_name != fuelName)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        Inventory inventory = user.GetInventory();
        if (!inventory.HaveItem(fuelName))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuelName);
            return false;
        }
        user.Message(MessageHud.MessageType.Center, "$msg_added " + fuelName);
        inventory.RemoveItem(fuelName, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        Inventory inventory = user.GetInventory();
        if (item == null) item = FindCookableItem(inventory);
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
            return false;
        }
        ItemConversion conversion = GetItemConversion(item);
        if (conversion == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
            return false;
        }
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        inventory.RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddOre", conversion.m_from.gameObject.name, false);
        m_addedOreTime = Time.time;
        if (m_addOreAnimationDuration > 0f) SetAnimation(true);
        return true;
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner()) return;
        SetFuel(Mathf.Min(GetFuel() + 1f, m_maxFuel));
    }

    private void RPC_AddOre(long sender, string name, bool unused)
    {
        if (!m_nview.IsOwner() || !IsItemAllowed(name)) return;
        ZDO zdo = m_nview.GetZDO();
        int size = GetQueueSize();
        zdo.Set(("item" + size).GetStableHashCode(), name);
        zdo.Set(s_queued, size + 1);
        m_addedOreTime = Time.time;
    }

    // The owner's work: time spent with ore and fuel turns queued ore into products.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSmelter()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        float now = Time.time;
        // Elapsed time comes from Time.time, and the first run after loading counts none, so
        // nothing is made for time the smelter was not loaded. The game keeps a network-time stamp
        // in the ZDO and catches up on that time when it next updates.
        float dt = m_lastUpdateTime < 0f ? 0f : now - m_lastUpdateTime;
        m_lastUpdateTime = now;
        ZDO zdo = m_nview.GetZDO();
        float acc = zdo.GetFloat(s_accTime, 0f);
        bool working = CanProcess();
        if (working) acc += dt;
        while (CanProcess() && acc >= m_secPerProduct)
        {
            acc -= m_secPerProduct;
            ItemConversion conversion = GetItemConversion(GetQueuedOre());
            RemoveOneOre();
            if (m_maxFuel > 0) SetFuel(GetFuel() - m_fuelPerProduct);
            if (conversion?.m_to != null) Spawn(conversion.m_to);
        }
        if (GetQueueSize() == 0) acc = 0f;
        zdo.Set(s_accTime, acc);
        SetAnimation(working || Time.time - m_addedOreTime < m_addOreAnimationDuration);
    }

    private void Spawn(ItemDrop product)
    {
        ItemDrop.ItemData item = product.m_itemData.Clone();
        item.m_dropPrefab = product.gameObject;
        ItemDrop.DropItem(item, 1, transform.position + transform.forward + Vector3.up, Quaternion.identity);
    }

    private bool CanProcess() => GetQueueSize() > 0 && (m_maxFuel <= 0 || GetFuel() >= m_fuelPerProduct);

    private void RemoveOneOre()
    {
        ZDO zdo = m_nview.GetZDO();
        int size = GetQueueSize();
        for (int i = 1; i < size; i++)
            zdo.Set(("item" + (i - 1)).GetStableHashCode(), zdo.GetString(("item" + i).GetStableHashCode()));
        zdo.Set(("item" + (size - 1)).GetStableHashCode(), "");
        zdo.Set(s_queued, size - 1);
    }

    private float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);

    private void SetFuel(float fuel) => m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(fuel, 0f));

    private int GetQueueSize() => m_nview.GetZDO().GetInt(s_queued);

    private string GetQueuedOre() => m_nview.GetZDO().GetString("item0".GetStableHashCode());

    private void SetAnimation(bool active)
    {
        if (m_enabledObject != null) m_enabledObject.SetActive(active);
    }

    private bool IsItemAllowed(string itemName) => GetItemConversion(itemName) != null;

    private ItemConversion GetItemConversion(string itemName) =>
        m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == itemName);

    private ItemConversion GetItemConversion(ItemDrop.ItemData item) =>
        m_conversion.Find(c => c.m_from != null && c.m_from.m_itemData.m_shared.m_name == item.m_shared.m_name);

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion conversion in m_conversion)
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                if (conversion.m_from != null && item.m_shared.m_name == conversion.m_from.m_itemData.m_shared.m_name) return item;
        return null;
    }
}
