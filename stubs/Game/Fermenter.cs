// Stand-in for the game's Fermenter. Not the real game; the plainest form: the content (an input prefab name) and
// its start time live in the ZDO, set through the fermenter's own "RPC_AddItem" (sent with the prefab name's stable
// hash); after m_fermentationDuration seconds it is ready and a tap ("RPC_Tap") drops the products. Whether it has
// a roof and is exposed is worked out by the game from the scene; here the two private fields keep what the host
// sets (both start false).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fermenter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    private enum Status { Empty, Fermenting, Exposed, Ready }

    private static readonly int s_content = "Content".GetStableHashCode();
    private static readonly int s_startTime = "StartTime".GetStableHashCode();

    public string m_name = "$piece_fermenter";
    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    [NonSerialized] private ZNetView m_nview;
    // Set by the host through reflection (the game finds them by looking at the scene around the fermenter).
#pragma warning disable CS0649
    [NonSerialized] private bool m_hasRoof;
    [NonSerialized] private bool m_exposed;
#pragma warning restore CS0649

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<int, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_Tap", RPC_Tap);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string text;
        switch (GetStatus())
        {
            case Status.Empty:
                text = m_name + " ( $piece_container_empty )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_fermenter_add";
                break;
            case Status.Fermenting:
                text = m_name + " ( " + ContentName() + ", $piece_fermenter_fermenting )";
                break;
            case Status.Exposed:
                text = m_name + " ( " + ContentName() + ", $piece_fermenter_exposed )";
                break;
            default:
                text = m_name + " ( " + ContentName() + ", $piece_fermenter_ready )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_fermenter_tap";
                break;
        }
        return Localization.instance.Localize(text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        if (!PrivateArea.CheckAccess(transform.position)) return true;
        switch (GetStatus())
        {
            case Status.Empty:
                if (!m_hasRoof)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_fermenter_noroof");
                    return false;
                }
                if (m_exposed)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_fermenter_exposed");
                    return false;
                }
                ItemDrop.ItemData item = FindCookableItem(user.GetInventory());
                if (item == null)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
                    return true;
                }
                ItemConversion conversion = GetConversion(item);
                user.GetInventory().RemoveItem(item, 1);
                m_nview.InvokeRPC("RPC_AddItem", conversion.m_from.gameObject.name.GetStableHashCode(), false);
                user.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$msg_added", item.m_shared.m_name));
                return true;
            case Status.Ready:
                m_nview.InvokeRPC("RPC_Tap");
                return true;
            default:
                return false;
        }
    }

    private void RPC_AddItem(long sender, int prefabHash, bool unused)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Empty) return;
        ItemConversion conversion = m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name.GetStableHashCode() == prefabHash);
        if (conversion == null) return;
        m_nview.GetZDO().Set(s_content, conversion.m_from.gameObject.name);
        // StartTime is taken from Time.time, which starts at zero each session, so a brew's
        // progress does not carry over a restart here; the game stores the network time in the ZDO
        // instead.
        m_nview.GetZDO().Set(s_startTime, Time.time);
    }

    private void RPC_Tap(long sender)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Ready) return;
        ItemConversion conversion = ContentConversion();
        m_nview.GetZDO().Set(s_content, "");
        if (conversion?.m_to == null) return;
        ItemDrop.ItemData item = conversion.m_to.m_itemData.Clone();
        item.m_dropPrefab = conversion.m_to.gameObject;
        ItemDrop.DropItem(item, conversion.m_producedItems, transform.position + transform.forward + Vector3.up, Quaternion.identity);
    }

    private Status GetStatus()
    {
        if (string.IsNullOrEmpty(GetContent())) return Status.Empty;
        if (m_exposed) return Status.Exposed;
        // Readiness compares Time.time with the stored start. The game measures against the
        // network time, so a stored start from an earlier session counts differently here.
        return Time.time - m_nview.GetZDO().GetFloat(s_startTime, 0f) >= m_fermentationDuration ? Status.Ready : Status.Fermenting;
    }

    private string GetContent() => m_nview.GetZDO().GetString(s_content);

    private ItemConversion ContentConversion() => m_conversion.Find(c => c.m_from != null && c.m_from.gameObject.name == GetContent());

    private string ContentName()
    {
        ItemConversion conversion = ContentConversion();
        return conversion != null ? conversion.m_from.m_itemData.m_shared.m_name : GetContent();
    }

    private ItemConversion GetConversion(ItemDrop.ItemData item) =>
        m_conversion.Find(c => c.m_from != null && c.m_from.m_itemData.m_shared.m_name == item.m_shared.m_name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion conversion in m_conversion)
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                if (conversion.m_from != null && item.m_shared.m_name == conversion.m_from.m_itemData.m_shared.m_name) return item;
        return null;
    }
}
