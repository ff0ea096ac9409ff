using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(Player), "HaveRequirementItems")]
    internal static class Player_HaveRequirementItems_Patch
    {
        private static void Prefix(Player __instance, out bool __state)
        {
            // The state remembers whether this call entered the context, so that only that call
            // leaves it.
            __state = CraftContext.Enter(__instance);
        }
        /// <summary>
        /// The finalizer runs even if the original throws, so the context is always left again. The
        /// exception is passed through unchanged.
        /// </summary>
        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Player), "HaveRequirements", new[] { typeof(Piece), typeof(Player.RequirementMode) })]
    internal static class Player_HaveRequirementsPiece_Patch
    {
        private static void Prefix(Player __instance, out bool __state)
        {
            __state = CraftContext.Enter(__instance);
        }
        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }

    /// <summary>One spot in one drawer.</summary>
    internal readonly struct SlotRef
    {
        internal readonly Drawer Drawer;
        internal readonly int Slot;
        internal string Item { get { return Drawer.GetItem(Slot); } }
        internal string Data { get { return Drawer.GetData(Slot); } }
        internal int Count { get { return Drawer.GetCount(Slot); } }
        internal bool IsFree { get { return Drawer.IsFree(Slot); } }

        internal SlotRef(Drawer drawer, int slot)
        {
            Drawer = drawer;
            Slot = slot;
        }

        internal bool Holds(string prefab, string data)
        {
            return Drawer.Holds(Slot, prefab, data);
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
    internal static class Smelter_OnAddFuel_Patch
    {
        private static bool Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (!ModConfig.CraftFromDrawers.Value)
            {
                return true;
            }
            var player = user as Player;
            var zNetView = (__instance as Component).GetComponent<ZNetView>();
            // Anything other than the local player on a valid network object goes to the game's
            // own code.
            if (player == null || player != Player.m_localPlayer || zNetView == null || !zNetView.IsValid())
            {
                return true;
            }
            if (__instance.m_fuelItem == null)
            {
                return true;
            }
            var fuel = __instance.m_fuelItem.m_itemData.m_shared.m_name;
            // A wrong item is refused here without running the original.
            if (item != null && item.m_shared.m_name != fuel)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
                __result = false;
                return false;
            }
            // Holding Shift fills the smelter up. Without Shift, a player who carries fuel is
            // handled by the game's own code.
            var topUp = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (player.GetInventory().HaveItem(fuel) && !topUp)
            {
                return true;
            }
            var traverse = Traverse.Create(__instance);
            var currentFuel = traverse.Method("GetFuel").GetValue<float>();
            // Fuel is rounded down: at 7.4 out of 10 there is room for 2 units. When there is no
            // room for a whole unit, the smelter counts as full.
            var missing = Mathf.FloorToInt(__instance.m_maxFuel - currentFuel);
            if (missing <= 0)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                __result = false;
                return false;
            }
            int amount = topUp ? missing : 1;
            amount = Mathf.Min(amount, missing);
            int fromInventory = 0;
            if (player.GetInventory() != null)
            {
                fromInventory = Mathf.Min(amount, player.GetInventory().CountItems(fuel));
                if (fromInventory > 0)
                {
                    player.GetInventory().RemoveItem(fuel, fromInventory);
                }
            }
            var rest = amount - fromInventory;
            int fromDrawers = 0;
            if (rest > 0)
            {
                fromDrawers = DrawerNetwork.TakeForCraft(fuel, rest);
            }
            var total = fromInventory + fromDrawers;
            if (total > 0)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_added " + fuel + (total > 1 ? " x" + total : ""));
                for (int i = 0; i < total; ++i)
                {
                    // One add-fuel RPC is sent for each unit taken, so the smelter's owner adds
                    // them one by one.
                    zNetView.InvokeRPC("RPC_AddFuel", new object[0]);
                }
                __result = true;
                return false;
            }
            // If nothing was found, the original runs and shows the game's own reply.
            return true;
        }
    }
}
