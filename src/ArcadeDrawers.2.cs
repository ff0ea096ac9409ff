using BepInEx.Configuration;

namespace ArcadeDrawers
{
    /// <summary>
    /// One stock line: Count is the total across Compartments compartments of the same Prefab and
    /// Data.
    /// </summary>
    internal sealed class StockEntry
    {
        internal string Prefab;
        internal string Data;
        internal ItemDrop Drop;
        internal int Count;
        internal int Compartments;
        internal string LocalName;
    }

    /// <summary>
    /// Config entries for one tier; they override the matching TierDef defaults.
    /// </summary>
    internal sealed class TierConfig
    {
        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<int> Stacks;
        internal ConfigEntry<string> Station;
        internal ConfigEntry<string> Requirements;
    }

    /// <summary>
    /// Built-in defaults for a tier. Requirements holds three strings of "Prefab:amount" pairs,
    /// comma-separated.
    /// </summary>
    internal sealed class TierDef
    {
        internal int Number;
        internal string Key;
        internal string RawName;
        internal string Section;
        internal string SourcePrefab;
        internal int Stacks;
        internal string Station;
        internal string[] Requirements;
        internal float Health;
        internal WearNTear.MaterialType Material;
        internal bool IronFittings;
        internal bool Marble;

        /// <summary>
        /// Wood is tier 1; All lists tiers in Number order, and code may index it that way.
        /// </summary>
        internal static readonly TierDef Wood = new TierDef
        {
            Number = 1,
            Key = "wood",
            RawName = "Wooden Drawer",
            Section = "3 - Wooden Drawers",
            SourcePrefab = "piece_chest_wood",
            Stacks = 24,
            Station = "piece_workbench",
            Requirements = new[] { "Wood:10", "Wood:12", "Wood:16" },
            Health = 400f,
            Material = WearNTear.MaterialType.Wood,
        };

        internal static readonly TierDef Iron = new TierDef
        {
            Number = 2,
            Key = "iron",
            RawName = "Iron-bound Drawer",
            Section = "4 - Iron-bound Drawers",
            SourcePrefab = "piece_chest",
            Stacks = 64,
            Station = "forge",
            Requirements = new[] { "FineWood:10,Iron:2", "FineWood:12,Iron:3", "FineWood:14,Iron:4" },
            Health = 1000f,
            Material = WearNTear.MaterialType.Wood,
            IronFittings = true,
        };

        internal static readonly TierDef BlackMarble = new TierDef
        {
            Number = 3,
            Key = "marble",
            RawName = "Black Marble Drawer",
            Section = "5 - Black Marble Drawers",
            SourcePrefab = "piece_chest_blackmetal",
            Stacks = 160,
            Station = "blackforge",
            Requirements = new[] { "BlackMarble:10,YggdrasilWood:6,Copper:2", "BlackMarble:12,YggdrasilWood:6,Copper:3", "BlackMarble:14,YggdrasilWood:8,Copper:4" },
            Health = 1500f,
            Material = WearNTear.MaterialType.Stone,
            Marble = true,
        };

        /// <summary>
        /// Order matches Number, from 1 to 3.
        /// </summary>
        internal static readonly TierDef[] All = { Wood, Iron, BlackMarble };

        internal string Name
        {
            get
            {
                // An unknown Key falls back to the wood label rather than failing.
                string suffix;
                switch (Key)
                {
                    case "wood": suffix = "Wood"; break;
                    case "iron": suffix = "Iron"; break;
                    case "marble": suffix = "Marble"; break;
                    default: suffix = "Wood"; break;
                }
                // Label resolved through Loc, so it follows the active language.
                return Loc.T("Tier" + suffix);
            }
        }
    }
}
