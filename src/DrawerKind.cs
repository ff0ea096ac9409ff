/*
 * Pairs one tier with one layout and derives the prefab names and display name from the tier key
 * and the layout suffix. All builds every combination, with tiers in the outer loop, so one tier's
 * kinds sit together.
 */
using System.Collections.Generic;

namespace ArcadeDrawers;

/// <summary>
/// One tier + size combination of a drawer.
/// </summary>
internal sealed class DrawerKind
{
    internal TierDef Tier;
    internal LayoutDef Layout;

    internal string PrefabName => "arcade_drawer_" + Tier.Key + "_" + Layout.Suffix;
    internal string LegacyPrefabName => "velsavik_drawer_" + Tier.Key + "_" + Layout.Suffix;
    internal string Name => Layout.DisplayName(Tier);

    internal static DrawerKind[] All()
    {
        var list = new List<DrawerKind>();
        foreach (TierDef tier in TierDef.All)
        foreach (LayoutDef layout in LayoutDef.All)
            list.Add(new DrawerKind { Tier = tier, Layout = layout });
        return list.ToArray();
    }
}
