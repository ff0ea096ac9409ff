using HarmonyLib;

namespace ArcadeDrawers
{
    // The cooking station: on interact, when the station is neither done
    // nor full and the inventory holds nothing to cook, cook an item taken
    // from a nearby drawer.
    [HarmonyPatch(typeof(CookingStation), "OnInteract")]
    internal static class CookingStation_OnInteract_Patch
    {
        private static bool Prefix(CookingStation __instance, Humanoid user, ref bool __result)
        {
            if (!ModConfig.CraftFromDrawers.Value)
            {
                return true;
            }
            var player = user as Player;
            var nview = __instance.GetComponent<ZNetView>();
            // Only the local player's own interaction may take from drawers; other players and
            // invalid stations fall back to vanilla.
            if (player == null || player != Player.m_localPlayer || nview == null || !nview.IsValid())
            {
                return true;
            }
            var traverse = Traverse.Create(__instance);
            if (traverse.Method("HaveDoneItem").GetValue<bool>() || traverse.Method("IsStationFull").GetValue<bool>())
            {
                return true;
            }
            if (traverse.Method("FindCookableItem", new object[] { player.GetInventory() }).GetValue<ItemDrop.ItemData>() != null)
            {
                return true; // there is food in the inventory: keep the vanilla behaviour
            }

            CookingStation.ItemConversion conversion = null;
            // The first allowed conversion with stock in a drawer wins, in the station's own
            // order.
            foreach (CookingStation.ItemConversion c in __instance.m_conversion)
            {
                if (c.m_from == null || !traverse.Method("IsItemAllowed", new object[] { c.m_from.m_itemData }).GetValue<bool>())
                {
                    continue;
                }
                if (DrawerNetwork.CraftCount(c.m_from.m_itemData.m_shared.m_name) > 0)
                {
                    conversion = c;
                    break;
                }
            }
            if (conversion == null || conversion.m_from == null)
            {
                return true;
            }

            string itemName = conversion.m_from.m_itemData.m_shared.m_name;
            string fromPrefab = conversion.m_from.gameObject.name;

            // Taking the item before sending the RPC means nothing is cooked unless an item really
            // left a drawer.
            if (DrawerNetwork.TakeForCraft(itemName, 1) <= 0)
            {
                return true; // nothing was taken: the vanilla message will say it
            }
            // The same RPC the game uses with the player's items.
            if (!nview.HasOwner())
            {
                // The RPC acts through the station's owner; claiming an unowned station makes this
                // client the one that handles it.
                nview.ClaimOwnership();
            }
            nview.InvokeRPC("RPC_AddItem", fromPrefab, false);
            if (__instance.m_skill != Skills.SkillType.None)
            {
                Player.m_localPlayer.RaiseSkill(__instance.m_skill, 0.4f);
            }
            // Returning false skips the vanilla interact, which would otherwise look in the
            // inventory again and report nothing to cook.
            __result = true;
            return false;
        }
    }
}
