using System;

namespace ArcadeDrawers
{
    // Is the game looking for an item for a construction, a recipe or a
    // station because of the local player's action, with the option to take
    // it from a nearby drawer?
    //
    // It is off while an action runs through Without, such as refunds and
    // relocations.
    internal static class CraftContext
    {
        private static int _depth;

        /// <summary>
        /// A counter rather than a flag, so nested Enter and Exit pairs keep it on until the
        /// outermost one exits.
        /// </summary>
        internal static bool Active => _depth > 0 && ModConfig.CraftFromDrawers.Value;

        internal static bool Enter(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return false;
            }
            _depth++;
            return true;
        }

        /// <summary>
        /// Only a call whose Enter returned true may decrement; the check on zero keeps the depth
        /// from going negative.
        /// </summary>
        internal static void Exit(bool entered)
        {
            if (entered && _depth > 0)
            {
                _depth--;
            }
        }

        // Runs the action with Active off, then restores the previous state.
        internal static void Without(Action action)
        {
            // Saved and restored instead of decremented, so Exit calls made inside the action
            // cannot unbalance the outer depth.
            int saved = _depth;
            _depth = 0;
            try { action(); }
            finally { _depth = saved; }
        }

        internal static bool IsLocalInventory(Inventory inventory)
        {
            return Player.m_localPlayer != null && inventory == Player.m_localPlayer.GetInventory();
        }
    }
}
