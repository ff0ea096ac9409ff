using System.Collections.Generic;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>One drawer kind: a material tier times a layout.</summary>
internal sealed class DrawerKind
{
    internal TierDef Tier;
    internal LayoutDef Layout;

    /// <summary>
    /// Prefab names must stay stable across saves; the legacy name keeps older pieces resolvable.
    /// </summary>
    internal string PrefabName => "arcade_drawer_" + Tier.Key + "_" + Layout.Suffix;

    internal string LegacyPrefabName => "velsavik_drawer_" + Tier.Key + "_" + Layout.Suffix;

    internal string Name => Layout.DisplayName(Tier);

    /// <summary>
    /// One kind per tier and layout pair, tiers in the outer loop.
    /// </summary>
    internal static DrawerKind[] All()
    {
        var list = new List<DrawerKind>();
        foreach (var tier in TierDef.All)
            foreach (var layout in LayoutDef.All)
                list.Add(new DrawerKind { Tier = tier, Layout = layout });
        return list.ToArray();
    }
}
