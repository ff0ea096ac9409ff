// Stand-in for the game's Fireplace (campfire, hearth, torches). Not the real game; the plainest form: the fuel lives
// in the ZDO under ZDOVars.s_fuel, rises by one through the fire's own "RPC_AddFuel", and burns down over time on
// the owner (one unit every m_secPerFuel seconds). A fire that can be turned off keeps its on/off state in the ZDO.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    private static readonly int s_state = "state".GetStableHashCode();

    public string m_name = "Fire";
    public float m_startFuel = 3f;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public bool m_infiniteFuel;
    public bool m_canTurnOff;
    public bool m_canRefill = true;
    public float m_holdRepeatInterval = 0.2f;
    public ItemDrop m_fuelItem;

    [NonSerialized] private ZNetView m_nview;
    [NonSerialized] private float m_lastUseTime;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        if (m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1f) < 0f)
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register("RPC_ToggleOn", RPC_ToggleOn);
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_infiniteFuel || !IsBurning()) return;
        // Fuel burns only while this object updates, by frame time. The game burns by the network
        // time passed since the last update, which is kept in the ZDO, so its fires also lose fuel
        // for time their area was not loaded.
        SetFuel(GetFuel() - Time.deltaTime / m_secPerFuel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold)
        {
            if (m_holdRepeatInterval <= 0f || Time.time - m_lastUseTime < m_holdRepeatInterval) return false;
        }
        m_lastUseTime = Time.time;
        if (!m_nview.HasOwner()) m_nview.ClaimOwnership();
        if (m_canTurnOff && !hold && !alt && GetFuel() > 0f)
        {
            m_nview.InvokeRPC("RPC_ToggleOn");
            return true;
        }
        if (!m_canRefill || m_infiniteFuel || m_fuelItem == null) return false;
        string fuelName = m_fuelItem.m_itemData.m_shared.m_name;
        Inventory inventory = user.GetInventory();
        if (!inventory.HaveItem(fuelName))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_outof " + fuelName, 0, null, false);
            return false;
        }
        if (GetFuel() > m_maxFuel - 1f)
        {
            user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_cantaddmore", fuelName), 0, null, false);
            return false;
        }
        user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_fireadding", fuelName), 0, null, false);
        inventory.RemoveItem(fuelName, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    public bool IsBurning() => GetFuel() > 0f && (!m_canTurnOff || IsOn());

    private bool IsOn() => m_nview.GetZDO().GetInt(s_state, 1) == 1;

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner()) return;
        SetFuel(Mathf.Min(GetFuel() + 1f, m_maxFuel));
        if (m_canTurnOff) m_nview.GetZDO().Set(s_state, 1);
    }

    private void RPC_ToggleOn(long sender)
    {
        if (m_nview.IsOwner()) m_nview.GetZDO().Set(s_state, IsOn() ? 0 : 1);
    }

    private float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);

    private void SetFuel(float fuel) => m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Clamp(fuel, 0f, m_maxFuel));
}
