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

    /// <summary>
    /// One kind exists for every tier and layout pair. For example, 3 tiers and 2 layouts give 6
    /// kinds.
    /// </summary>
    internal static DrawerKind[] All()
    {
        var List = new List<DrawerKind>();
        foreach (TierDef Tier in TierDef.All)
        foreach (LayoutDef Layout in LayoutDef.All)
            List.Add(new DrawerKind { Tier = Tier, Layout = Layout });
        return List.ToArray();
    }
}
