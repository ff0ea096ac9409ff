/*
 * Wraps the build HUD's piece info in CraftContext: the Enter result goes to Exit, which the
 * finalizer runs even when the game throws.
 */
using System;
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    internal static class Hud_SetupPieceInfo_Patch
    {
        private static void Prefix(Piece piece, out bool __state) { __state = CraftContext.Enter(Player.m_localPlayer); }

        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }
}
