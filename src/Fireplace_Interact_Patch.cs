/*
 * Lets the local player fuel a fireplace from the drawers as well as the inventory, and with a
 * Shift key held, fill it completely in one use. The prefix falls back to the game's own Interact
 * whenever it has nothing to do: the feature is off, the user is another character, a plain press
 * should turn the fire off, the fire cannot be refilled, or the inventory alone can pay for a
 * single-unit use. Otherwise it takes fuel from the inventory first and from DrawerNetwork for the
 * rest. It sends one RPC_AddFuel per unit and stamps the private last-use time so held use keeps
 * its repeat interval.
 */
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(Fireplace), "Interact")]
    internal static class Fireplace_Interact_Patch
    {
        private static bool Prefix(Fireplace __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            if (!ModConfig.CraftFromDrawers.Value) return true;

            Player player = user as Player;
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Only the local player's own use is taken over; any other user, or a fireplace
            // without a valid network view, goes through the game's handler.
            if (player == null || player != Player.m_localPlayer || nview == null || !nview.IsValid()) return true;

            if (hold)
            {
                // Held use repeats at the fireplace's own interval, read from its private last-use
                // time (set below when the patch takes the use over, as the game's own method does),
                // so holding does not add fuel every frame.
                if (__instance.m_holdRepeatInterval <= 0f) return true;
                float lastUseTime = Traverse.Create(__instance).Field("m_lastUseTime").GetValue<float>();
                if (Time.time - lastUseTime < __instance.m_holdRepeatInterval) return true;
            }

            if (!nview.HasOwner()) nview.ClaimOwnership();

            float fuel = nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
            // A plain press on a burning fireplace that can be turned off is left to the game.
            if (__instance.m_canTurnOff && !hold && !alt && fuel > 0f) return true;
            if (!__instance.m_canRefill || __instance.m_infiniteFuel) return true;
            if (__instance.m_fuelItem == null) return true;

            string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
            bool addAll = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Without Shift, if the inventory has fuel, the game's normal single-unit use applies
            // unchanged.
            if (player.GetInventory().HaveItem(fuelName, true) && !addAll) return true;

            // Space is rounded up, so fuel 7.5 of max 10 gives space 3.
            int space = Mathf.CeilToInt(__instance.m_maxFuel - fuel);
            if (space <= 0)
            {
                user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_cantaddmore", fuelName), 0, null, false);
                Traverse.Create(__instance).Field("m_lastUseTime").SetValue(Time.time);
                __result = false;
                return false;
            }

            // With Shift, all the space is wanted; otherwise one unit. For example, with space 3,
            // Shift held and 1 fuel item carried, 1 comes from the inventory and 2 are asked of
            // the drawers.
            int wanted = addAll ? space : 1;
            wanted = Mathf.Min(wanted, space);

            int fromInventory = 0;
            Inventory inventory = player.GetInventory();
            if (inventory != null)
            {
                fromInventory = Mathf.Min(wanted, inventory.CountItems(fuelName, -1, true));
                if (fromInventory > 0)
                    inventory.RemoveItem(fuelName, fromInventory, -1, true);
            }

            int missing = wanted - fromInventory;
            int fromDrawers = 0;
            if (missing > 0)
                fromDrawers = DrawerNetwork.TakeForCraft(fuelName, missing);

            int total = fromInventory + fromDrawers;
            // When neither source yields any fuel, the game's handler runs instead.
            if (total <= 0) return true;

            user.Message(MessageHud.MessageType.Center,
                         Localization.instance.Localize("$msg_fireadding", fuelName) + (total > 1 ? " x" + total : ""), 0, null, false);
            // Each RPC adds one unit, so the count of calls equals the units taken.
            for (int i = 0; i < total; i++)
                nview.InvokeRPC("RPC_AddFuel");
            Traverse.Create(__instance).Field("m_lastUseTime").SetValue(Time.time);
            __result = true;
            return false;
        }
    }
}
