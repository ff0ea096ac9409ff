/*
 * Changes the amount label of each recipe requirement so it counts drawer contents as well as the
 * inventory. The prefix and finalizer wrap the game's method in CraftContext like the other
 * crafting patches. The postfix runs last, reads the "current/required" text the game wrote, and
 * replaces it with the larger of that current value and inventory plus drawer count. It turns the
 * label white when that covers the requirement.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
    internal static class InventoryGui_SetupRequirement_Patch
    {
        private static void Prefix(Player player, out bool __state) { __state = CraftContext.Enter(player); }

        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality,
                                     int craftMultiplier)
        {
            if (!ModConfig.CraftFromDrawers.Value || player == null || player != Player.m_localPlayer ||
                req?.m_resItem == null || elementRoot == null)
                return;

            // The label is found by its child name; without it or its text component, the game's
            // label stays as is.
            Transform amountTransform = elementRoot.Find("res_amount");
            if (amountTransform == null) return;
            TMP_Text text = amountTransform.GetComponent<TMP_Text>();
            if (text == null) return;

            string sharedName = req.m_resItem.m_itemData?.m_shared?.m_name;
            if (string.IsNullOrEmpty(sharedName)) return;

            int required = req.GetAmount(quality) * craftMultiplier;
            if (required <= 0) return;

            int current = 0;
            // Only the part before '/' is parsed; if that fails, current stays 0.
            if (!string.IsNullOrEmpty(text.text))
            {
                string[] split = text.text.Split('/');
                if (split.Length > 0) int.TryParse(split[0].Trim(), out current);
            }

            int invCount = 0;
            CraftContext.Without(() => invCount = player.GetInventory().CountItems(sharedName));

            int crafts = DrawerNetwork.CraftCount(sharedName);
            if (crafts <= 0 && req.m_resItem.gameObject != null)
                crafts = DrawerNetwork.CraftCount(req.m_resItem.gameObject.name);

            int effective = invCount + crafts;
            // For example, a label "3/10" with 3 carried and 20 in drawers shows 23, written as
            // "23/10" and coloured white.
            int shown = Mathf.Max(current, effective);
            text.text = ItemInfo.ShortCount(shown) + "/" + ItemInfo.ShortCount(required);

            if (shown >= required)
                text.color = Color.white;
        }
    }
}
