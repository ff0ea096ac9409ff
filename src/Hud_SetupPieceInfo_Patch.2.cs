using System;
using HarmonyLib;

namespace ArcadeDrawers
{
    /// <summary>
    /// Wraps Hud.SetupPieceInfo in a craft context for the local player.
    /// </summary>
    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    internal static class Hud_SetupPieceInfo_Patch
    {
        private static void Prefix(Piece piece, out bool __state)
        {
            // The flag from Enter tells Exit whether this call opened the context.
            __state = CraftContext.Enter(Player.m_localPlayer);
        }

        /// <summary>
        /// Finalizer runs even if SetupPieceInfo throws, so the context is always closed; the
        /// exception is passed on unchanged.
        /// </summary>
        private static Exception Finalizer(Exception __exception, bool __state)
        {
            CraftContext.Exit(__state);
            return __exception;
        }
    }
}
