using System;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Lets a fireplace take its fuel from the drawers of the network when the
    /// player does not carry enough. Holding Shift adds everything missing,
    /// otherwise a single unit. Fuel carried in the inventory is used first; only
    /// the remainder is taken from the drawers. Enabled by
    /// ModConfig.CraftFromDrawers.
    /// </summary>
    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Interact))]
    internal static class Fireplace_Interact_Patch
    {
        private static bool Prefix(Fireplace __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            if (!ModConfig.CraftFromDrawers.Value) return true;

            Player player = user as Player;
            ZNetView view = __instance.GetComponent<ZNetView>();
            // Only the local player is handled, so another peer's interaction never draws from
            // this player's drawers.
            if (player == null || player != Player.m_localPlayer || view == null || !view.IsValid()) return true;

            if (hold)
            {
                // Vanilla rate limit for holding the key.
                if (__instance.m_holdRepeatInterval <= 0f) return true;
                // The field is private, so it is read through Traverse.
                float lastUse = HarmonyLib.Traverse.Create(__instance).Field("m_lastUseTime").GetValue<float>();
                if (Time.time - lastUse < __instance.m_holdRepeatInterval) return true;
            }

            // Owning the view lets this client read the fuel and send the fuel RPCs with current
            // values.
            if (!view.HasOwner()) view.ClaimOwnership();

            float fuel = view.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);

            // Extinguish toggle: a plain interact with the fire burning goes vanilla's way.
            if (__instance.m_canTurnOff && !hold && !alt && fuel > 0f)
            {
                return true;
            }

            // Fires that cannot be refilled or never run out are left to vanilla.
            if (!__instance.m_canRefill || __instance.m_infiniteFuel) return true;
            if (__instance.m_fuelItem == null) return true;

            string prefabName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
            bool bulk = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // Fuel carried and no Shift: vanilla path.
            if (player.GetInventory().HaveItem(prefabName) && !bulk) return true;

            // Rounded up, so a partial unit of room still counts as one; 9.3 of 10 gives 1.
            int missing = Mathf.CeilToInt(__instance.m_maxFuel - fuel);
            if (missing <= 0)
            {
                player.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$msg_cantaddmore", prefabName));
                __result = false;
                return false;
            }

            // Amount wanted: everything missing with Shift, otherwise one unit.
            // The inventory supplies what it can; the drawers supply the rest.
            int wanted = bulk ? missing : 1;
            // Caps the request so a fire is never given more than it can hold.
            wanted = Mathf.Min(wanted, missing);

            int fromInventory = 0;
            if (player.GetInventory() is var inv && inv != null)
            {
                fromInventory = Mathf.Min(wanted, inv.CountItems(prefabName));
                // Taken before the drawers so carried fuel always goes first.
                if (fromInventory > 0) inv.RemoveItem(prefabName, fromInventory);
            }

            int needed = wanted - fromInventory;
            int fromDrawers = 0;
            if (needed > 0)
            {
                fromDrawers = DrawerNetwork.TakeForCraft(prefabName, needed);
            }

            int total = fromInventory + fromDrawers;
            if (total > 0)
            {
                // One fuel RPC per unit added.
                player.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$msg_fireadding", prefabName)
                    + (total > 1 ? " x" + total : ""));
                for (int i = 0; i < total; i++)
                {
                    // Each RPC adds one unit, so total calls equal total units removed.
                    view.InvokeRPC("RPC_AddFuel", Array.Empty<object>());
                }
                __result = true;
                return false;
            }

            // Nothing found: the vanilla path handles it.
            return true;
        }
    }
}
