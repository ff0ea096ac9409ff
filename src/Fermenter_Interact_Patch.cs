namespace ArcadeDrawers;

using HarmonyLib;
using UnityEngine;

/// <summary>
/// Lets a fermenter take its ingredients from the drawers when the local player carries none.
///
/// The vanilla checks still decide the behaviour: the roof, the exposure, the current status and
/// whether the player carries an ingredient are all evaluated by the game. Only the final
/// "no item found" answer is overridden.
/// </summary>
[HarmonyPatch(typeof(Fermenter))]
internal static class Fermenter_Interact_Patch
{
    [HarmonyPatch(nameof(Fermenter.Interact))]
    [HarmonyPrefix]
    private static bool Interact_Prefix(Fermenter __instance, Humanoid user, bool hold, bool alt, ref bool __result)
    {
        if (hold || !ModConfig.CraftFromDrawers.Value) return true;

        // Drawer stock belongs to the local player, so any other user gets the vanilla behaviour.
        if (user is not Player player || player != Player.m_localPlayer) return true;

        var nview = __instance.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return true;
        // Without ward access the vanilla code handles the refusal.
        if (!PrivateArea.CheckAccess(__instance.transform.position, 0f, true, false)) return true;

        var t = Traverse.Create(__instance);

        // Only an empty fermenter under a roof and out of the weather takes from the drawers.
        var status = t.Method("GetStatus").GetValue<int>();
        if (status != 0) return true;
        if (!t.Field<bool>("m_hasRoof").Value || t.Field<bool>("m_exposed").Value) return true;

        // The player carries an ingredient: drawers are only a last resort.
        if (t.Method("FindCookableItem", player.GetInventory()).GetValue<ItemDrop.ItemData>() != null)
            return true;

        Fermenter.ItemConversion? match = null;
        // The first conversion in list order found in the drawers, under either its display name
        // or its prefab name, is the one used.
        foreach (var conversion in __instance.m_conversion)
        {
            if (conversion?.m_from == null) continue;
            var display = conversion.m_from.m_itemData?.m_shared?.m_name;
            var prefab = conversion.m_from.gameObject.name;
            if (DrawerNetwork.CraftCount(display) > 0 || DrawerNetwork.CraftCount(prefab) > 0)
            {
                match = conversion;
                break;
            }
        }
        if (match == null || match.m_from == null) return true;

        var matchName = match.m_from.m_itemData?.m_shared?.m_name;
        var matchPrefab = match.m_from.gameObject.name;
        var taken = 0;
        // One unit, by display name first, then by prefab name. If nothing is taken, vanilla runs
        // as if the patch weren't there.
        if (!string.IsNullOrEmpty(matchName)) taken = DrawerNetwork.TakeForCraft(matchName!, 1);
        if (taken <= 0 && !string.IsNullOrEmpty(matchPrefab))
            taken = DrawerNetwork.TakeForCraft(matchPrefab!, 1);
        if (taken <= 0) return true;

        // Ownership is claimed before sending, so the fermenter has an owner to receive the item,
        // identified by its prefab name hash.
        if (!nview.HasOwner()) nview.ClaimOwnership();
        nview.InvokeRPC("RPC_AddItem", matchPrefab.GetStableHashCode(), false);

        var label = Localization.instance?.Localize(matchName ?? matchPrefab) ?? (matchName ?? matchPrefab);
        player.Message(MessageHud.MessageType.TopLeft,
            Localization.instance?.Localize("$msg_added", label) ?? $"Added {label}");

        // The interaction counts as handled and the vanilla Interact is skipped.
        __result = true;
        return false;
    }

    [HarmonyPatch(nameof(Fermenter.GetHoverText))]
    [HarmonyPostfix]
    private static void GetHoverText_Postfix(Fermenter __instance, ref string __result)
    {
        if (!ModConfig.CraftFromDrawers.Value || __instance == null || Player.m_localPlayer == null) return;

        var t = Traverse.Create(__instance);

        var status = t.Method("GetStatus").GetValue<int>();
        if (status != 0) return;
        if (!t.Field<bool>("m_hasRoof").Value || t.Field<bool>("m_exposed").Value) return;
        if (t.Method("FindCookableItem", Player.m_localPlayer.GetInventory()).GetValue<ItemDrop.ItemData>() != null)
            return;

        foreach (var conversion in __instance.m_conversion)
        {
            if (conversion?.m_from == null) continue;
            var display = conversion.m_from.m_itemData?.m_shared?.m_name;
            var prefab = conversion.m_from.gameObject.name;
            if (DrawerNetwork.CraftCount(display) <= 0 && DrawerNetwork.CraftCount(prefab) <= 0)
                continue;

            var label = Localization.instance?.Localize(display ?? prefab) ?? (display ?? prefab);
            var from = Loc.T("FromDrawers");
            // The line holds localization tokens, so the whole text is localized again after
            // appending. Only the first available ingredient is offered.
            __result += $"\n[<color=yellow><b>$KEY_Use</b></color>] $piece_fermenter_add {label} (<color=orange>{from}</color>)";
            if (Localization.instance != null)
                __result = Localization.instance.Localize(__result);
            break;
        }
    }

    /// <summary>
    /// While crafting from the local inventory, offers an ingredient stored in the drawers when
    /// the inventory holds none. The inventory argument is never touched.
    /// </summary>
    [HarmonyPatch("FindCookableItem")]
    [HarmonyPostfix]
    private static void FindCookableItem_Postfix(Fermenter __instance, Inventory inventory, ref ItemDrop.ItemData? __result)
    {
        // Only during a crafting pass over the local inventory, and only when vanilla found
        // nothing. The prefab's item data is returned; no drawer stock is taken here.
        if (__result != null || !CraftContext.Active || !ModConfig.CraftFromDrawers.Value) return;
        if (!CraftContext.IsLocalInventory(inventory)) return;
        if (__instance?.m_conversion == null) return;

        foreach (var conversion in __instance.m_conversion)
        {
            if (conversion?.m_from == null) continue;

            var name = conversion.m_from.m_itemData?.m_shared?.m_name;
            var id = conversion.m_from.gameObject.name;
            if (DrawerNetwork.CraftCount(name) > 0 || DrawerNetwork.CraftCount(id) > 0)
            {
                __result = conversion.m_from.m_itemData;
                break;
            }
        }
    }
}
