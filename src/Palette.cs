using BepInEx.Configuration;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Colours of the drawer's front: the number of items stored and the bar of how full the compartment is.
    /// </summary>
    internal static class Palette
    {
        /// <summary>
        /// Colour components run 0..1. Alphas below 1 on the bar let the drawer's wood show
        /// through.
        /// </summary>
        internal static readonly Color CountText = new Color(1f, 0.95f, 0.84f);
        internal static readonly Color BarBack = new Color(0.06f, 0.05f, 0.04f, 0.8f);
        internal static readonly Color BarFill = new Color(0.96f, 0.74f, 0.24f, 0.95f);
        internal static readonly Color BarFull = new Color(0.3f, 0.88f, 0.52f, 0.95f);
    }
}
