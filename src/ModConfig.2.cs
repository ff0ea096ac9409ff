using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// All options, grouped into sections.
    /// </summary>
    internal static class ModConfig
    {
        internal static ConfigEntry<string> Language;
        internal static ConfigEntry<KeyCode> TakeOneKey;
        internal static ConfigEntry<string> Blacklist;
        internal static ConfigEntry<string> HammerTab;
        internal static ConfigEntry<float> DrawerSize;
        internal static ConfigEntry<bool> CraftFromDrawers;
        internal static ConfigEntry<float> CraftRange;
        internal static ConfigEntry<float> LedgerRange;
        internal static ConfigEntry<bool> StoreAllSkipsHotbar;
        internal static ConfigEntry<string> LedgerRequirements;
        internal static ConfigEntry<string> LedgerStation;
        internal static ConfigEntry<float> FrontDistance;
        internal static ConfigEntry<float> PictureSize;
        internal static ConfigEntry<float> PictureY;
        internal static ConfigEntry<float> PictureBrightness;
        internal static ConfigEntry<float> LabelY;
        internal static ConfigEntry<float> LabelWidth;
        internal static ConfigEntry<float> LabelHeight;
        internal static ConfigEntry<float> LabelOpacity;
        internal static ConfigEntry<float> NumberSize;
        internal static ConfigEntry<bool> ShowBar;
        internal static ConfigEntry<float> BarY;
        internal static ConfigEntry<float> BarHeight;
        internal static ConfigEntry<bool> PickupEnabled;
        internal static ConfigEntry<float> PickupRange;
        internal static ConfigEntry<float> PickupInterval;
        internal static ConfigEntry<bool> AutoFeedSmelters;
        internal static ConfigEntry<bool> AutoFeedWood;
        internal static ConfigEntry<bool> AutoFeedOre;
        internal static ConfigEntry<bool> AutoFeedCoal;
        internal static ConfigEntry<float> AutoFeedRange;
        internal static ConfigEntry<int> AutoFeedReserveWood;
        internal static ConfigEntry<int> AutoFeedReserveOre;
        internal static ConfigEntry<int> AutoFeedReserveCoal;
        internal static ConfigEntry<bool> AutoFeedStopWhenOutputFull;
        private static HashSet<string> _blacklist = new HashSet<string>();
        private static string _blacklistSource;

        /// <summary>
        /// Increases every time the look of the front changes, so the drawers can rebuild it
        /// right away.
        /// </summary>
        internal static int FrontVersion { get; private set; }

        private static TierConfig[] _tiers;

        internal static event Action OnLanguageChanged;

        internal static ConfigFile File { get; private set; }

        internal static TierConfig Tier(TierDef tier)
        {
            // Tier numbers start at 1, so tier 1 reads slot 0; a tier outside the bound range
            // throws. Only valid after Bind has filled the array.
            return _tiers[tier.Number - 1];
        }

        /// <summary>
        /// Options that only the computer where they are set uses.
        /// </summary>
        internal static bool IsLocalOnly(ConfigDefinition definition)
        {
            // The whole drawer front section, the take-one key, the hammer tab name and the pickup
            // scan interval count as local; every other option is shared with the other players.
            return ((definition.Section == "6 - Drawer Front"
                     || (definition.Section == "0 - General"
                         && (definition.Key == "TakeOneKey" || definition.Key == "HammerTab")))
                    || (definition.Section == "7 - Pickup" && definition.Key == "Interval"));
        }

        /// <summary>
        /// Items that can never go into a drawer, read again from the config whenever it
        /// changes.
        /// </summary>
        internal static bool IsBlacklisted(string prefabName)
        {
            // The set is rebuilt only when the text differs from the text it was last built from,
            // so repeated checks cost one string comparison. The first call always builds, because
            // the cached text starts as null.
            if (_blacklistSource != Blacklist.Value)
            {
                _blacklistSource = Blacklist.Value;
                // A null value counts as empty. Empty pieces and pieces that are only spaces are
                // dropped, and matching ignores case, so " coins, ,Thunderstone" holds Coins and
                // Thunderstone.
                _blacklist = new HashSet<string>((Blacklist.Value ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => s.Length > 0), StringComparer.OrdinalIgnoreCase);
            }
            return _blacklist.Contains(prefabName);
        }

        private static void BindFront(ConfigFile cfg)
        {
            // Each front option is wrapped in Rebuilds, so changing any of them bumps FrontVersion
            // once.
            FrontDistance = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "Distance", 8f,
                new ConfigDescription("How far the picture, the number and the bar stand out from the wood, in centimeters. If some of them disappear into the drawer from far away, raise it.", new AcceptableValueRange<float>(0.3f, 15f))));
            PictureSize = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "PictureSize", 0.58f,
                new ConfigDescription("Size of the item's picture, as a fraction of the compartment.", new AcceptableValueRange<float>(0.15f, 1f))));
            PictureY = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "PictureY", 0.13f,
                new ConfigDescription("Height of the picture's centre: 0 = middle of the compartment, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.45f, 0.45f))));
            PictureBrightness = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "PictureBrightness", 1f,
                new ConfigDescription("Brightness of the item's icon on the drawer: 1 = as in the inventory, lower = darker.", new AcceptableValueRange<float>(0.2f, 1f))));
            LabelY = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "LabelY", -0.235f,
                new ConfigDescription("Height of the dark label with the number: 0 = middle, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.45f, 0.45f))));
            LabelWidth = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "LabelWidth", 0.62f,
                new ConfigDescription("Width of the label (and of the bar), as a fraction of the compartment.", new AcceptableValueRange<float>(0.15f, 1f))));
            LabelHeight = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "LabelHeight", 0.16f,
                new ConfigDescription("Height of the label, as a fraction of the compartment. The number grows with it.", new AcceptableValueRange<float>(0.05f, 0.5f))));
            LabelOpacity = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "LabelOpacity", 0.88f,
                new ConfigDescription("How dark the label behind the number is: 0 = no label, only the outlined number; 1 = solid.", new AcceptableValueRange<float>(0f, 1f))));
            NumberSize = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "NumberSize", 0.9f,
                new ConfigDescription("Height of the number, as a fraction of the label's height.", new AcceptableValueRange<float>(0.3f, 1.5f))));
            ShowBar = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "ShowBar", true,
                "Show the bar of how full the compartment is."));
            BarY = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "BarY", -0.333f,
                new ConfigDescription("Height of the bar: 0 = middle, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.48f, 0.48f))));
            BarHeight = Rebuilds(cfg.Bind(
                "6 - Drawer Front", "BarHeight", 0.053f,
                new ConfigDescription("Thickness of the bar, as a fraction of the compartment.", new AcceptableValueRange<float>(0.005f, 0.15f))));
        }

        /// <summary>
        /// Hooks the entry so that every change to it bumps FrontVersion. Must run only once per
        /// entry, or a single change counts more than once.
        /// </summary>
        private static ConfigEntry<T> Rebuilds<T>(ConfigEntry<T> entry)
        {
            entry.SettingChanged += delegate { FrontVersion++; };
            return entry;
        }

        internal static void Bind(ConfigFile cfg)
        {
            // Kept so other code can reach the same config file after binding.
            File = cfg;
            DrawerSize = cfg.Bind(
                "0 - General", "DrawerSize", 0.5f,
                new ConfigDescription("Width and height of a drawer, in meters (it is half as deep). 0.5 = four of them side by side fill a 2 m wall, 1 = two. Also resizes already built drawers.", new AcceptableValueRange<float>(0.3f, 1f)));
            // Changing the size takes effect at once, through DrawerPrefabs.ApplySize, on drawers
            // already built.
            DrawerSize.SettingChanged += (a, b) => DrawerPrefabs.ApplySize();
            Language = cfg.Bind(
                "0 - General", "Language", "English",
                new ConfigDescription("Language for interface, ledger and notifications (English, Bulgarian, German).", new AcceptableValueList<string>("English", "Bulgarian", "German", "en", "bg", "de")));
            // The handler is copied to a local first, so a listener removed between the null check
            // and the call cannot cause a null call.
            Language.SettingChanged += (a, b) =>
            {
                var changed = OnLanguageChanged;
                if (changed != null) changed();
            };
            HammerTab = cfg.Bind(
                "0 - General", "HammerTab", "Arcade Drawers",
                "Name of the hammer tab that holds the drawers and the ledger. Needs Jotunn (without it, or with this left empty, they go in the Furniture tab).");
            TakeOneKey = cfg.Bind(
                "0 - General", "TakeOneKey", KeyCode.LeftControl,
                "Hold this key while pressing Use on a drawer to take a single item instead of a whole stack.");
            Blacklist = cfg.Bind(
                "0 - General", "Blacklist", string.Empty,
                "Items that can never go into a drawer, as comma-separated prefab names (e.g. Coins,Thunderstone).");
            CraftFromDrawers = cfg.Bind(
                "1 - Crafting", "CraftFromDrawers", true,
                "Workbenches, forges, cauldrons and the hammer also use the materials stored in nearby drawers.");
            CraftRange = cfg.Bind(
                "1 - Crafting", "Range", 150f,
                new ConfigDescription("Drawers within this many meters of you count for crafting and building.", new AcceptableValueRange<float>(2f, 500f)));
            LedgerRange = cfg.Bind(
                "2 - Ledger", "Range", 25f,
                new ConfigDescription("The Drawer Ledger lists and fills every drawer within this many meters of it.", new AcceptableValueRange<float>(5f, 500f)));
            StoreAllSkipsHotbar = cfg.Bind(
                "2 - Ledger", "StoreAllSkipsHotbar", true,
                "The ledger's Store all button leaves the first row of your inventory (hotbar) alone.");
            LedgerRequirements = cfg.Bind(
                "2 - Ledger", "Requirements", "Wood:10,LeatherScraps:4,Resin:4",
                "Cost of the Drawer Ledger, as Prefab:Amount separated by commas.");
            LedgerStation = cfg.Bind(
                "2 - Ledger", "CraftingStation", "piece_workbench",
                "Crafting station that must be nearby to build the Drawer Ledger. Empty = none.");
            // The front options are bound here, between the ledger and pickup sections.
            BindFront(cfg);
            PickupEnabled = cfg.Bind(
                "7 - Pickup", "Enabled", true,
                "Items lying on the ground near a drawer go into it by themselves if a matching compartment has room.");
            PickupRange = cfg.Bind(
                "7 - Pickup", "Range", 50f,
                new ConfigDescription("How far from a drawer, in meters, items on the ground are pulled in.", new AcceptableValueRange<float>(1f, 500f)));
            PickupInterval = cfg.Bind(
                "7 - Pickup", "Interval", 2f,
                new ConfigDescription("Seconds between scans for items on the ground.", new AcceptableValueRange<float>(0.25f, 10f)));
            AutoFeedSmelters = cfg.Bind(
                "8 - Auto Feeding", "Enabled", true,
                "Automatically feed wood into kilns and ore/fuel into smelters and blast furnaces from nearby drawers.");
            AutoFeedWood = cfg.Bind(
                "8 - Auto Feeding", "FeedWood", false,
                "Automatically feed wood into charcoal kilns to produce coal.");
            AutoFeedOre = cfg.Bind(
                "8 - Auto Feeding", "FeedOre", true,
                "Automatically feed metal ores into smelters and blast furnaces.");
            AutoFeedCoal = cfg.Bind(
                "8 - Auto Feeding", "FeedCoal", true,
                "Automatically feed coal/fuel into smelters and blast furnaces.");
            AutoFeedRange = cfg.Bind(
                "8 - Auto Feeding", "Range", 50f,
                new ConfigDescription("Distance from the kiln or smelter to pull items from drawers.", new AcceptableValueRange<float>(2f, 500f)));
            AutoFeedReserveWood = cfg.Bind(
                "8 - Auto Feeding", "ReserveWood", 50,
                new ConfigDescription("Minimum wood to keep in drawers when feeding Charcoal Kilns (never combusted into coal).", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedReserveOre = cfg.Bind(
                "8 - Auto Feeding", "ReserveOre", 0,
                new ConfigDescription("Minimum ore to keep in drawers when feeding Smelters and Blast Furnaces (0 = smelt all).", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedReserveCoal = cfg.Bind(
                "8 - Auto Feeding", "ReserveCoal", 0,
                new ConfigDescription("Minimum coal/fuel to keep in drawers when fueling Smelters and Blast Furnaces.", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedStopWhenOutputFull = cfg.Bind(
                "8 - Auto Feeding", "StopWhenOutputFull", true,
                "Stop feeding wood or ore if the destination drawer for the produced item is completely full.");

            // One entry per tier, indexed by tier number minus one so that Tier can find it. The
            // order of TierDef.All does not matter.
            _tiers = new TierConfig[TierDef.All.Length];
            foreach (var tier in TierDef.All)
            {
                var section = tier.Section;
                var entry = new TierConfig
                {
                    Enabled = cfg.Bind(section, "Enabled", true,
                        "The " + tier.Name + "s can be built with the hammer."),
                    Stacks = cfg.Bind(section, "Stacks", tier.Stacks,
                        new ConfigDescription("How many full stacks one drawer holds.", new AcceptableValueRange<int>(1, 10000))),
                    Station = cfg.Bind(section, "CraftingStation", tier.Station,
                        "Crafting station that must be nearby to build them (piece_workbench, forge, blackforge...). Empty = none."),
                    Requirements = cfg.Bind(section, "Requirements", tier.Requirements[LayoutDef.Single.Index],
                        "Cost of the " + tier.Name + ", as Prefab:Amount separated by commas.")
                };
                _tiers[tier.Number - 1] = entry;
            }
        }
    }
}
