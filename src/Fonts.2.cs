using System.Linq;
using TMPro;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// The TMP font assets the mod uses, chosen once from the loaded ones.
    /// </summary>
    internal static class Fonts
    {
        private static TMP_FontAsset _numbers;

        /// <summary>
        /// Font of the numbers: a bold Norse font, else any Norse font, else the
        /// inventory's container name font, else an Averia font, else any loaded
        /// font.
        /// </summary>
        internal static TMP_FontAsset Numbers
        {
            get
            {
                // Searched once and then cached; a null result is searched for again on the next
                // access.
                if (_numbers != null) return _numbers;

                // Includes assets not in any scene, so fonts from bundles are found too.
                TMP_FontAsset[] all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                _numbers =
                    all.FirstOrDefault(f => f.name.IndexOf("Norse", System.StringComparison.OrdinalIgnoreCase) >= 0
                                            && f.name.IndexOf("Bold", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? all.FirstOrDefault(f => f.name.IndexOf("Norse", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? (InventoryGui.instance != null ? InventoryGui.instance.m_containerName.font : null)
                    ?? all.FirstOrDefault(f => f.name.IndexOf("Averia", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? all.FirstOrDefault();
                return _numbers;
            }
        }
    }
}
