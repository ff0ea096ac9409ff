using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
    // Smelters and charcoal kilns feed from our drawers.
    //
    // Using the ore switch can pull the input from nearby drawers, and the owner of a smelter
    // keeps its fuel and its queue topped up from drawers after every update.

    [HarmonyPatch(typeof(Smelter), "OnAddOre")]
    internal static class Smelter_OnAddOre_Patch
    {
        /// <summary>
        /// Takes over the ore switch only for the local player on a valid view; any other user or a
        /// failed check returns true, so the game's own handler runs unchanged.
        /// </summary>
        private static bool Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (!ModConfig.CraftFromDrawers.Value) return true;

            var player = user as Player;
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // A null or foreign user falls through to the game here, before any inventory or
            // drawer is touched.
            if (player == null || player != Player.m_localPlayer || nview == null || !nview.IsValid()) return true;

            Traverse ft = Traverse.Create(__instance);
            bool quantity = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if (item != null)
            {
                // A held item without Shift is the plain one-item case, which the game already
                // handles.
                if (!quantity) return true;
            }
            else
            {
                ItemDrop.ItemData cookable = ft.Method("FindCookableItem", player.GetInventory()).GetValue<ItemDrop.ItemData>();
                // Without Shift, an ore carried in the inventory is left to the game; a null
                // result with no item goes on to the drawer lookup below.
                if (cookable != null && !quantity) return true;
                item = cookable;
            }

            int current = ft.Method("GetQueueSize").GetValue<int>();

            Smelter.ItemConversion conv = null;
            // A smelter takes one ore type at a time, so a non-empty queue decides the conversion
            // before the held item does.
            if (current > 0)
            {
                string queued = ft.Method("GetQueuedOre").GetValue<string>();
                if (!string.IsNullOrEmpty(queued))
                {
                    string cleanQueued = ItemInfo.CleanPrefabName(queued);
                    conv = __instance.m_conversion
                        .FirstOrDefault(c => c != null && c.m_from != null
                                          && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == cleanQueued);
                }
            }
            // With nothing queued, the held or found item picks the recipe; its prefab name is
            // compared against cleaned conversion names.
            if (conv == null && item != null)
            {
                string prefabName = ItemInfo.GetPrefabName(item);
                if (!string.IsNullOrEmpty(prefabName))
                    conv = __instance.m_conversion
                        .FirstOrDefault(c => c != null && c.m_from != null
                                          && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == prefabName);
            }
            // In drawer-craft mode, feed from any recipe whose input we have in a drawer.
            if (conv == null)
            {
                foreach (Smelter.ItemConversion candidate in __instance.m_conversion)
                {
                    if (candidate == null || candidate.m_from == null) continue;
                    string cleanPrefab = ItemInfo.CleanPrefabName(candidate.m_from.gameObject.name);
                    if (!ft.Method("IsItemAllowed", cleanPrefab).GetValue<bool>()) continue;
                    string itemName = candidate.m_from.m_itemData.m_shared.m_name;
                    if (DrawerNetwork.CraftCount(itemName) > 0) { conv = candidate; break; }
                }
            }
            // No recipe matched and no drawer holds an input, so the game shows its own message.
            if (conv == null || conv.m_from == null) return true;

            string cleanPrefabRaw = ItemInfo.CleanPrefabName(conv.m_from.gameObject.name);
            string itemNameRaw = conv.m_from.m_itemData.m_shared.m_name;

            // Rejected here, not by the game, because the input may come from drawers the game
            // never sees.
            if (!ft.Method("IsItemAllowed", cleanPrefabRaw).GetValue<bool>())
            {
                user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
                __result = false;
                return false;
            }

            int max = __instance.m_maxOre;
            // Free queue slots; with m_maxOre 10 and 7 queued, space is 3.
            int space = max - current;
            if (space <= 0)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                __result = false;
                return false;
            }

            // Without Shift a single item goes in; with Shift the free space is filled.
            int requested = quantity ? space : 1;
            // Clamps the Shift case too, so requested stays within 1..space.
            requested = Mathf.Min(requested, space);

            int fromInventory = 0;
            Inventory inv = player.GetInventory();
            if (inv != null)
            {
                // The inventory is drained first and drawers only cover the rest; with 3 wanted
                // and 1 carried, 2 come from drawers.
                fromInventory = Mathf.Min(requested, inv.CountItems(itemNameRaw));
                if (fromInventory > 0) inv.RemoveItem(itemNameRaw, fromInventory);
            }

            int fromDrawers = 0;
            int shortfall = requested - fromInventory;
            if (shortfall > 0) fromDrawers = DrawerNetwork.TakeForCraft(itemNameRaw, shortfall);

            int total = fromInventory + fromDrawers;
            if (total > 0)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_added " + itemNameRaw + (total > 1 ? " x" + total : ""));
                // One RPC per item because RPC_AddOre is sent one ore at a time; the count is
                // exactly what was removed.
                for (int k = 0; k < total; k++) nview.InvokeRPC("RPC_AddOre", cleanPrefabRaw, false);
                ft.Field("m_addedOreTime").SetValue(Time.time);
                if (__instance.m_addOreAnimationDuration > 0f) ft.Method("SetAnimation", true).GetValue();
                __result = true;
                return false;
            }

            // Nothing was available anywhere, so the game's own handler reports it.
            return true;
        }
    }

    [HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
    internal static class Smelter_UpdateSmelter_Patch
    {
        /// <summary>
        /// Runs after every update but only on the owner, so exactly one client pulls from drawers
        /// and nothing is fed twice.
        /// </summary>
        private static void Postfix(Smelter __instance)
        {
            if (!ModConfig.AutoFeedSmelters.Value) return;
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

            Vector3 center = __instance.transform.position;
            float range = ModConfig.AutoFeedRange.Value;
            int reserveWood = ModConfig.AutoFeedReserveWood.Value;
            int reserveOre = ModConfig.AutoFeedReserveOre.Value;
            int reserveCoal = ModConfig.AutoFeedReserveCoal.Value;
            bool stopWhenFull = ModConfig.AutoFeedStopWhenOutputFull.Value;

            Traverse ft = Traverse.Create(__instance);
            int current = ft.Method("GetQueueSize").GetValue<int>();
            int max = __instance.m_maxOre;

            // Top the fuel up first.
            if (ModConfig.AutoFeedCoal.Value && __instance.m_maxFuel > 0 && __instance.m_fuelItem != null)
            {
                float curFuel = ft.Method("GetFuel").GetValue<float>();
                // Whole units only; fuel at 17.6 of 20 gives 2, never a fractional top-up.
                int fuelWanted = Mathf.FloorToInt(__instance.m_maxFuel - curFuel);
                if (fuelWanted > 0)
                {
                    string fuelPrefab = ItemInfo.CleanPrefabName(__instance.m_fuelItem.gameObject.name);
                    string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
                    // The reserve keeps that many in the drawers; taken may be less than wanted,
                    // down to zero.
                    int fuelTaken = DrawerNetwork.TakeWithReserve(fuelName, fuelPrefab, fuelWanted, reserveCoal, center, range);
                    for (int k = 0; k < fuelTaken; k++) nview.InvokeRPC("RPC_AddFuel");
                }
            }

            // Fuel-only machines stop here after their fuel top-up.
            if (max <= 0) return;
            if (__instance.m_conversion == null) return;

            // Keep feeding whatever is already queued.
            if (current > 0)
            {
                string queued = ft.Method("GetQueuedOre").GetValue<string>();
                if (!string.IsNullOrEmpty(queued))
                {
                    string cleanQueued = ItemInfo.CleanPrefabName(queued);
                    Smelter.ItemConversion conv = __instance.m_conversion
                        .FirstOrDefault(c => c != null && c.m_from != null
                                          && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == cleanQueued);

                    if (conv != null && conv.m_from != null)
                    {
                        string outputPrefab = conv.m_to != null ? ItemInfo.CleanPrefabName(conv.m_to.gameObject.name) : string.Empty;

                        // Feeding pauses while the drawer for the output is full, and only when
                        // that check is on.
                        if (!(stopWhenFull && !string.IsNullOrEmpty(outputPrefab)
                                           && DrawerNetwork.OutputDrawerIsFull(outputPrefab, center, range))
                            && current < max)
                        {
                            int space = max - current;
                            string itemName = conv.m_from.m_itemData.m_shared.m_name;
                            // Wood inputs and anything turning into coal count as fuel, so kilns
                            // follow the wood switch and reserve, not the ore ones.
                            bool isFuel = outputPrefab == "Coal" || cleanQueued == "Wood" || cleanQueued == "FineWood" || cleanQueued == "RoundLog"
                                                                 || cleanQueued == "YggdrasilWood";
                            // Returns rather than skipping, since the queued type is the only one
                            // that may be added now.
                            if (!isFuel && !ModConfig.AutoFeedOre.Value) return;
                            if (isFuel && !ModConfig.AutoFeedWood.Value) return;

                            int reserveForThis = isFuel ? reserveWood : reserveOre;
                            int taken = DrawerNetwork.TakeWithReserve(itemName, cleanQueued, space, reserveForThis, center, range);
                            for (int k = 0; k < taken; k++) nview.InvokeRPC("RPC_AddOre", cleanQueued, false);
                        }
                    }
                }
            }
            else
            {
                // Nothing queued: start on the first conversion the drawers can supply.
                foreach (Smelter.ItemConversion conv in __instance.m_conversion)
                {
                    if (conv == null || conv.m_from == null) continue;

                    string cleanPrefab = ItemInfo.CleanPrefabName(conv.m_from.gameObject.name);
                    string itemName = conv.m_from.m_itemData.m_shared.m_name;
                    string outputPrefab = conv.m_to != null ? ItemInfo.CleanPrefabName(conv.m_to.gameObject.name) : string.Empty;

                    bool isFuel = outputPrefab == "Coal" || cleanPrefab == "Wood" || cleanPrefab == "FineWood" || cleanPrefab == "RoundLog"
                                                         || cleanPrefab == "YggdrasilWood";
                    if (isFuel && !ModConfig.AutoFeedWood.Value) continue;
                    if (!isFuel && !ModConfig.AutoFeedOre.Value) continue;

                    int reserveForCat = isFuel ? reserveWood : reserveOre;
                    int available = DrawerNetwork.AvailableWithReserve(itemName, cleanPrefab, reserveForCat, center, range);
                    if (available <= 0) continue;

                    if (stopWhenFull && !string.IsNullOrEmpty(outputPrefab)
                                     && DrawerNetwork.OutputDrawerIsFull(outputPrefab, center, range)) continue;

                    // Capped at the queue size, so starting a conversion fills at most m_maxOre.
                    int toFetch = Mathf.Min(max, available);
                    int taken = DrawerNetwork.TakeWithReserve(itemName, cleanPrefab, toFetch, reserveForCat, center, range);
                    if (taken > 0)
                    {
                        for (int k = 0; k < taken; k++) nview.InvokeRPC("RPC_AddOre", cleanPrefab, false);
                        // Stops after the first conversion that took anything, because the queue
                        // now holds that type.
                        break;
                    }
                }
            }
        }
    }

    // A drawer or ledger owned by a client without the mod is claimed before removal.
    [HarmonyPatch(typeof(WearNTear), "Remove")]
    internal static class WearNTear_Remove_Patch
    {
        private static void Prefix(WearNTear __instance)
        {
            // Only our drawer and ledger pieces are touched; other pieces are removed as usual.
            if (__instance.GetComponent<Drawer>() == null && __instance.GetComponent<Ledger>() == null) return;

            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || nview.IsOwner()) return;

            long owner = nview.GetZDO().GetOwner();
            // Claims ownership only when the owner is unknown or lacks the mod, so a modded owner
            // is left to handle removal itself.
            if (owner == 0L || !ModNetwork.HasMod(owner)) nview.ClaimOwnership();
        }
    }

    // While the ledger's search field has focus, game buttons read as not pressed.
    [HarmonyPatch]
    internal static class ZInput_Buttons_Patch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ZInput), "GetButtonDown", new[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), "GetButtonUp", new[] { typeof(string) });
            yield return AccessTools.Method(typeof(ZInput), "GetButton", new[] { typeof(string) });
        }

        /// <summary>
        /// Returning false skips the game's method and forces every button to read as not pressed
        /// while typing.
        /// </summary>
        private static bool Prefix(ref bool __result)
        {
            if (!LedgerPanel.SearchFocused) return true;
            __result = false;
            return false;
        }
    }

    // The same for keys, except Escape.
    [HarmonyPatch]
    internal static class ZInput_Keys_Patch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ZInput), "GetKeyDown", new[] { typeof(KeyCode), typeof(bool) });
            yield return AccessTools.Method(typeof(ZInput), "GetKeyUp", new[] { typeof(KeyCode), typeof(bool) });
            yield return AccessTools.Method(typeof(ZInput), "GetKey", new[] { typeof(KeyCode), typeof(bool) });
        }

        private static bool Prefix(KeyCode key, ref bool __result)
        {
            // Escape still passes through so the player can leave the search field.
            if (!LedgerPanel.SearchFocused || key == KeyCode.Escape) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_Patch
    {
        /// <summary>
        /// Builds drawer prefabs once the scene has registered the game's prefabs to copy from.
        /// </summary>
        private static void Postfix(ZNetScene __instance)
        {
            DrawerPrefabs.Build(__instance);
        }
    }
}
