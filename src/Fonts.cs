/*
 * Finds and caches the font asset used for drawn numbers. The lookup is tried in order of
 * preference: a loaded font whose name has both "Norse" and "Bold", then any "Norse" font, then
 * the inventory GUI's container-name font, then an "Averia" font, then the first loaded font. A
 * non-null result is cached for later reads; a null result leaves the search to run again on the
 * next read.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ArcadeDrawers
{
    internal static class Fonts
    {
        private static TMP_FontAsset _numbers;

        internal static TMP_FontAsset Numbers
        {
            get
            {
                if (_numbers != null) return _numbers;

                TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                TMP_FontAsset pick = all.FirstOrDefault(f => f.name.IndexOf("Norse", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                                             f.name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0) ??
                                     all.FirstOrDefault(f => f.name.IndexOf("Norse", StringComparison.OrdinalIgnoreCase) >= 0) ??
                                     (InventoryGui.instance != null ? InventoryGui.instance.m_containerName.font : null) ??
                                     all.FirstOrDefault(f => f.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) >= 0) ??
                                     all.FirstOrDefault();

                _numbers = pick;
                return _numbers;
            }
        }
    }
}
