/*
 * Holds every setting of the mod as static BepInEx entries, which Bind fills once from the
 * plugin's ConfigFile and the rest of the mod reads through each entry's Value. The two
 * comma-separated lists, Blacklist and KilnWoodBlacklist, are parsed lazily into case-insensitive
 * sets. Each set is parsed again only when its raw text no longer matches the text it was built
 * from. Every drawer-front entry is wrapped by Rebuilds, while DrawerSize and Language get their
 * own change callbacks. Per-tier settings sit in an array indexed by tier number minus one, so
 * Tier and every Value read work only after Bind has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// All configuration, in one place. The settings come out of BepInEx's config file.
    /// </summary>
    internal static class ModConfig
    {
        internal static ConfigEntry<string> Language;
        internal static ConfigEntry<KeyCode> TakeOneKey;
        internal static ConfigEntry<string> Blacklist;
        internal static ConfigEntry<string> HammerTab;
        internal static ConfigEntry<float> DrawerSize;

        // Crafting with drawer materials.
        internal static ConfigEntry<bool> CraftFromDrawers;
        internal static ConfigEntry<float> CraftRange;

        // Ledger.
        internal static ConfigEntry<float> LedgerRange;

        internal static ConfigEntry<bool> StoreAllSkipsHotbar;

        /// <summary>Cost of the ledger, as "Wood:10,LeatherScraps:4".</summary>
        internal static ConfigEntry<string> LedgerRequirements;

        /// <summary>Crafting station needed to build the ledger. Empty = none.</summary>
        internal static ConfigEntry<string> LedgerStation;

        // Drawer's front: the picture, the number and the bar.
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

        // Picking up items from the ground.
        internal static ConfigEntry<bool> PickupEnabled;

        internal static ConfigEntry<float> PickupRange;
        internal static ConfigEntry<float> PickupInterval;

        // Auto-feeding Charcoal Kilns and Smelters / Blast Furnaces from nearby drawers.
        internal static ConfigEntry<bool> AutoFeedSmelters;
        internal static ConfigEntry<bool> AutoFeedWood;
        internal static ConfigEntry<bool> AutoFeedProtectRareWood;

        /// <summary>Wood prefabs that must NEVER be fed into Charcoal Kilns to produce coal.</summary>
        internal static ConfigEntry<string> AutoFeedKilnWoodBlacklist;

        internal static ConfigEntry<bool> AutoFeedOre;
        internal static ConfigEntry<bool> AutoFeedCoal;
        internal static ConfigEntry<float> AutoFeedRange;
        internal static ConfigEntry<int> AutoFeedReserveWood;
        internal static ConfigEntry<int> AutoFeedReserveOre;
        internal static ConfigEntry<int> AutoFeedReserveCoal;
        internal static ConfigEntry<bool> AutoFeedStopWhenOutputFull;

        /// <summary>
        /// One TierConfig per entry of TierDef.All, filled by Bind; it stays null until then.
        /// </summary>
        private static TierConfig[] _tiers;

        /// <summary>Bumps whenever a drawer's front settings change, so drawers that are already built redraw it.</summary>
        internal static int FrontVersion { get; private set; }

        /// <summary>
        /// The ConfigFile that was handed to Bind, kept so other code can reach the same file.
        /// </summary>
        internal static ConfigFile File { get; private set; }

        /// <summary>Raised when the language setting changes.</summary>
        internal static event Action OnLanguageChanged;

        /// <summary>
        /// Tier numbers start at 1, so tier 1 reads slot 0 and tier 3 reads slot 2.
        /// </summary>
        internal static TierConfig Tier(TierDef tier) { return _tiers[tier.Number - 1]; }

        /// <summary>
        /// True for the settings that only concern the local player: the drawer's front, the take-one key, the hammer tab
        /// and the pickup interval.
        /// </summary>
        internal static bool IsLocalOnly(ConfigDefinition definition)
        {
            // Section and key strings are compared exactly and case-sensitively, so renaming any
            // of them in Bind or BindFront must be mirrored here. The whole drawer-front section
            // counts, but only two keys of section 0 and only Interval of section 7; the pickup
            // Range is not local-only.
            return definition.Section == "6 - Drawer Front"
                || (definition.Section == "0 - General" && (definition.Key == "TakeOneKey" || definition.Key == "HammerTab"))
                || (definition.Section == "7 - Pickup" && definition.Key == "Interval");
        }

        /// <summary>
        /// Parsed form of Blacklist. It starts empty with the default comparer and is replaced by a
        /// case-insensitive set on the first parse.
        /// </summary>
        private static HashSet<string> _blacklist = new HashSet<string>();
        /// <summary>
        /// Raw text the current set was parsed from. It starts null so the first non-null Blacklist
        /// value forces a parse.
        /// </summary>
        private static string _blacklistSource;

        internal static bool IsBlacklisted(string prefabName)
        {
            // String inequality compares contents, so any edit to the setting, even one made at
            // runtime, triggers a fresh parse on the next lookup.
            if (_blacklistSource != Blacklist.Value)
            {
                _blacklistSource = Blacklist.Value;
                // Entries are trimmed and blanks dropped, so " Coins, ,Thunderstone " yields
                // {Coins, Thunderstone}, and "coins" then matches as well.
                _blacklist = new HashSet<string>(
                    (Blacklist.Value ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0),
                    StringComparer.OrdinalIgnoreCase);
            }
            // Only the exact prefab name given is looked up here; unlike the kiln list, no cleaned
            // form is tried.
            return _blacklist.Contains(prefabName);
        }

        /// <summary>
        /// Cached parse of KilnWoodBlacklist, kept in step with the setting exactly as the general
        /// blacklist is.
        /// </summary>
        private static HashSet<string> _kilnWoodBlacklist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static string _kilnWoodBlacklistSource;

        /// <summary>
        /// Callers receive the cached set instance itself, not a copy. ToggleKilnWood therefore
        /// copies it before editing.
        /// </summary>
        internal static HashSet<string> GetKilnWoodBlacklistSet()
        {
            if (_kilnWoodBlacklistSource != AutoFeedKilnWoodBlacklist.Value)
            {
                _kilnWoodBlacklistSource = AutoFeedKilnWoodBlacklist.Value;
                _kilnWoodBlacklist = new HashSet<string>(
                    (AutoFeedKilnWoodBlacklist.Value ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0),
                    StringComparer.OrdinalIgnoreCase);
            }
            return _kilnWoodBlacklist;
        }

        /// <summary>
        /// Checks both the cleaned and the raw prefab name, so a list entry written either way
        /// matches. A null or empty name is never blacklisted, nor any name while ProtectRareWood is off.
        /// </summary>
        internal static bool IsWoodKilnBlacklisted(string prefabName)
        {
            // With ProtectRareWood off, the list is ignored entirely and every wood may go into a
            // kiln.
            if (string.IsNullOrEmpty(prefabName) || !AutoFeedProtectRareWood.Value) return false;
            string clean = ItemInfo.CleanPrefabName(prefabName);
            HashSet<string> set = GetKilnWoodBlacklistSet();
            // Both spellings are tried, so the list may hold either the name after
            // ItemInfo.CleanPrefabName or the name as passed in.
            return set.Contains(clean) || set.Contains(prefabName);
        }

        /// <summary>
        /// Flips one wood's membership in the kiln list and writes the result back to the setting.
        /// Only the cleaned name is added or removed.
        /// </summary>
        internal static void ToggleKilnWood(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return;
            string clean = ItemInfo.CleanPrefabName(prefabName);

            // Edits happen on a copy, so the cached set only changes once the new text has been
            // written.
            HashSet<string> set = new HashSet<string>(GetKilnWoodBlacklistSet(), StringComparer.OrdinalIgnoreCase);
            bool isBlacklisted = set.Contains(clean);

            // Blackwood and Ashwood are toggled as a pair. If either one is listed, both are
            // removed; otherwise both are added. For example, with only Ashwood listed, toggling
            // Blackwood leaves neither of them.
            if (clean == "Blackwood" || clean == "Ashwood")
            {
                isBlacklisted = set.Contains("Blackwood") || set.Contains("Ashwood");
                if (isBlacklisted)
                {
                    set.Remove("Blackwood");
                    set.Remove("Ashwood");
                }
                else
                {
                    set.Add("Blackwood");
                    set.Add("Ashwood");
                }
            }
            else
            {
                if (isBlacklisted)
                {
                    set.Remove(clean);
                }
                else
                {
                    set.Add(clean);
                }
            }

            // Assigning Value raises the entry's SettingChanged. The names are joined in the set's
            // own order, so the saved text may differ from the order the user typed.
            AutoFeedKilnWoodBlacklist.Value = string.Join(",", set);
            // Syncing the source text and the set here means the next GetKilnWoodBlacklistSet call
            // sees no difference and skips parsing again.
            _kilnWoodBlacklistSource = AutoFeedKilnWoodBlacklist.Value;
            _kilnWoodBlacklist = set;
        }

        /// <summary>
        /// Binds every setting of section "6 - Drawer Front" and wraps each one in Rebuilds. Sizes
        /// are fractions of one compartment. The Y values put 0 at the middle and ±0.5 at the
        /// edges, so PictureY 0.13 centres the picture 13% of the compartment's height above the
        /// middle.
        /// </summary>
        private static void BindFront(ConfigFile cfg)
        {
            FrontDistance = Rebuilds(cfg.Bind("6 - Drawer Front", "Distance", 8f, new ConfigDescription(
                "How far the picture, the number and the bar stand out from the wood, in centimeters. "
                + "If some of them disappear into the drawer from far away, raise it.", new AcceptableValueRange<float>(0.3f, 15f))));
            PictureSize = Rebuilds(cfg.Bind("6 - Drawer Front", "PictureSize", 0.58f, new ConfigDescription(
                "Size of the item's picture, as a fraction of the compartment.", new AcceptableValueRange<float>(0.15f, 1f))));
            PictureY = Rebuilds(cfg.Bind("6 - Drawer Front", "PictureY", 0.13f, new ConfigDescription(
                "Height of the picture's centre: 0 = middle of the compartment, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.45f, 0.45f))));
            PictureBrightness = Rebuilds(cfg.Bind("6 - Drawer Front", "PictureBrightness", 1f, new ConfigDescription(
                "Brightness of the item's icon on the drawer: 1 = as in the inventory, lower = darker.", new AcceptableValueRange<float>(0.2f, 1f))));
            LabelY = Rebuilds(cfg.Bind("6 - Drawer Front", "LabelY", -0.235f, new ConfigDescription(
                "Height of the dark label with the number: 0 = middle, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.45f, 0.45f))));
            LabelWidth = Rebuilds(cfg.Bind("6 - Drawer Front", "LabelWidth", 0.62f, new ConfigDescription(
                "Width of the label (and of the bar), as a fraction of the compartment.", new AcceptableValueRange<float>(0.15f, 1f))));
            LabelHeight = Rebuilds(cfg.Bind("6 - Drawer Front", "LabelHeight", 0.16f, new ConfigDescription(
                "Height of the label, as a fraction of the compartment. The number grows with it.", new AcceptableValueRange<float>(0.05f, 0.5f))));
            LabelOpacity = Rebuilds(cfg.Bind("6 - Drawer Front", "LabelOpacity", 0.88f, new ConfigDescription(
                "How dark the label behind the number is: 0 = no label, only the outlined number; 1 = solid.", new AcceptableValueRange<float>(0f, 1f))));
            // NumberSize scales against LabelHeight, so the defaults give a number 0.9 × 0.16 =
            // 0.144 of the compartment tall.
            NumberSize = Rebuilds(cfg.Bind("6 - Drawer Front", "NumberSize", 0.9f, new ConfigDescription(
                "Height of the number, as a fraction of the label's height.", new AcceptableValueRange<float>(0.3f, 1.5f))));
            ShowBar = Rebuilds(cfg.Bind("6 - Drawer Front", "ShowBar", true, "Show the bar of how full the compartment is."));
            BarY = Rebuilds(cfg.Bind("6 - Drawer Front", "BarY", -0.333f, new ConfigDescription(
                "Height of the bar: 0 = middle, 0.5 = top edge, -0.5 = bottom edge.", new AcceptableValueRange<float>(-0.48f, 0.48f))));
            BarHeight = Rebuilds(cfg.Bind("6 - Drawer Front", "BarHeight", 0.053f, new ConfigDescription(
                "Thickness of the bar, as a fraction of the compartment.", new AcceptableValueRange<float>(0.005f, 0.15f))));
        }

        /// <summary>Bumps FrontVersion whenever this setting changes, so drawers that are already built redraw.</summary>
        private static ConfigEntry<T> Rebuilds<T>(ConfigEntry<T> entry)
        {
            // Each change to a wrapped entry adds one to FrontVersion. Only a difference from a
            // previously seen value carries meaning, not the number itself.
            entry.SettingChanged += delegate { FrontVersion++; };
            return entry;
        }

        /// <summary>
        /// Must run before anything reads a setting, Tier included. It binds the sections in order
        /// 0, 1, 2, 6, 7, 8 and then one section per tier.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            File = cfg;

            DrawerSize = cfg.Bind("0 - General", "DrawerSize", 0.5f, new ConfigDescription(
                "Width and height of a drawer, in meters (it is half as deep). 0.5 = four of them side by side fill a 2 m wall, "
                + "1 = two. Also resizes already built drawers.", new AcceptableValueRange<float>(0.3f, 1f)));
            // A DrawerSize change goes straight to DrawerPrefabs.ApplySize, which is how drawers
            // that are already built get resized.
            DrawerSize.SettingChanged += delegate { DrawerPrefabs.ApplySize(); };
            // The list accepts both the full language names and the two-letter codes, so either
            // form passes validation.
            Language = cfg.Bind("0 - General", "Language", "English",
                new ConfigDescription("Language for interface, ledger and notifications (English, Bulgarian, German).",
                    new AcceptableValueList<string>("English", "Bulgarian", "German", "en", "bg", "de")));
            // The null-conditional call lets a language change happen harmlessly while nobody has
            // subscribed.
            Language.SettingChanged += delegate { OnLanguageChanged?.Invoke(); };
            HammerTab = cfg.Bind("0 - General", "HammerTab", "Arcade Drawers",
                "Name of the hammer tab that holds the drawers and the ledger. Needs Jotunn (without it, or with this left empty, they go in the Furniture tab).");
            TakeOneKey = cfg.Bind("0 - General", "TakeOneKey", KeyCode.LeftControl, "Hold this key while pressing Use on a drawer to take a single item instead of a whole stack.");
            Blacklist = cfg.Bind("0 - General", "Blacklist", string.Empty, "Items that can never go into a drawer, as comma-separated prefab names (e.g. Coins,Thunderstone).");

            CraftFromDrawers = cfg.Bind("1 - Crafting", "CraftFromDrawers", true, "Workbenches, forges, cauldrons and the hammer also use the materials stored in nearby drawers.");
            CraftRange = cfg.Bind("1 - Crafting", "Range", 150f,
                new ConfigDescription("Drawers within this many meters of you count for crafting and building.", new AcceptableValueRange<float>(2f, 500f)));

            LedgerRange = cfg.Bind("2 - Ledger", "Range", 25f,
                new ConfigDescription("The Drawer Ledger lists and fills every drawer within this many meters of it.", new AcceptableValueRange<float>(5f, 500f)));
            StoreAllSkipsHotbar = cfg.Bind("2 - Ledger", "StoreAllSkipsHotbar", true, "The ledger's Store all button leaves the first row of your inventory (hotbar) alone.");
            // Kept as raw text here; the Prefab:Amount pairs are parsed wherever the ledger piece
            // is built.
            LedgerRequirements = cfg.Bind("2 - Ledger", "Requirements", "Wood:10,LeatherScraps:4,Resin:4", "Cost of the Drawer Ledger, as Prefab:Amount separated by commas.");
            LedgerStation = cfg.Bind("2 - Ledger", "CraftingStation", "piece_workbench", "Crafting station that must be nearby to build the Drawer Ledger. Empty = none.");

            // The drawer-front entries are bound here, between the ledger and pickup sections.
            BindFront(cfg);

            PickupEnabled = cfg.Bind("7 - Pickup", "Enabled", true, "Items lying on the ground near a drawer go into it by themselves if a matching compartment has room.");
            PickupRange = cfg.Bind("7 - Pickup", "Range", 50f, new ConfigDescription(
                "How far from a drawer, in meters, items on the ground are pulled in.", new AcceptableValueRange<float>(1f, 500f)));
            PickupInterval = cfg.Bind("7 - Pickup", "Interval", 2f,
                new ConfigDescription("Seconds between scans for items on the ground.", new AcceptableValueRange<float>(0.25f, 10f)));

            AutoFeedSmelters = cfg.Bind("8 - Auto Feeding", "Enabled", true, "Automatically feed wood into kilns and ore/fuel into smelters and blast furnaces from nearby drawers.");
            AutoFeedWood = cfg.Bind("8 - Auto Feeding", "FeedWood", false, "Automatically feed wood into charcoal kilns to produce coal.");
            AutoFeedProtectRareWood = cfg.Bind("8 - Auto Feeding", "ProtectRareWood", true,
                "When feeding Charcoal Kilns, protect rare/precious woods (Fine Wood, Core Wood, Ancient Bark, Yggdrasil Wood, Ashwood) so they are never converted to coal.");
            // This default list is what IsWoodKilnBlacklisted and ToggleKilnWood start from until
            // the user edits it.
            AutoFeedKilnWoodBlacklist = cfg.Bind("8 - Auto Feeding", "KilnWoodBlacklist", "FineWood,RoundLog,ElderBark,YggdrasilWood,Blackwood,Ashwood",
                "Comma-separated list of wood prefabs to NEVER feed into Charcoal Kilns when ProtectRareWood is enabled.");
            AutoFeedOre = cfg.Bind("8 - Auto Feeding", "FeedOre", true, "Automatically feed metal ores into smelters and blast furnaces.");
            AutoFeedCoal = cfg.Bind("8 - Auto Feeding", "FeedCoal", true, "Automatically feed coal/fuel into smelters and blast furnaces.");
            AutoFeedRange = cfg.Bind("8 - Auto Feeding", "Range", 50f,
                new ConfigDescription("Distance from the kiln or smelter to pull items from drawers.", new AcceptableValueRange<float>(2f, 500f)));
            // Reserves are counts of items left behind in drawers; 0 means everything may be fed.
            AutoFeedReserveWood = cfg.Bind("8 - Auto Feeding", "ReserveWood", 50,
                new ConfigDescription("Minimum wood to keep in drawers when feeding Charcoal Kilns (never combusted into coal).", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedReserveOre = cfg.Bind("8 - Auto Feeding", "ReserveOre", 0,
                new ConfigDescription("Minimum ore to keep in drawers when feeding Smelters and Blast Furnaces (0 = smelt all).", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedReserveCoal = cfg.Bind("8 - Auto Feeding", "ReserveCoal", 0,
                new ConfigDescription("Minimum coal/fuel to keep in drawers when fueling Smelters and Blast Furnaces.", new AcceptableValueRange<int>(0, 10000)));
            AutoFeedStopWhenOutputFull = cfg.Bind("8 - Auto Feeding", "StopWhenOutputFull", true,
                "Stop feeding wood or ore if the destination drawer for the produced item is completely full.");

            // The array is sized to TierDef.All, so every defined tier has a slot.
            _tiers = new TierConfig[TierDef.All.Length];
            foreach (TierDef tier in TierDef.All)
            {
                // Each tier has its own section, so the same key names (Enabled, Stacks,
                // CraftingStation, Requirements) repeat once per tier.
                string section = tier.Section;
                // Defaults come from the tier definition. The requirement default is the one for
                // the single layout, taken by LayoutDef.Single.Index.
                TierConfig config = new TierConfig
                {
                    Enabled = cfg.Bind(section, "Enabled", true, "The " + tier.Name + "s can be built with the hammer."),
                    Stacks = cfg.Bind(section, "Stacks", tier.Stacks, new ConfigDescription("How many full stacks one drawer holds.", new AcceptableValueRange<int>(1, 10000))),
                    Station = cfg.Bind(section, "CraftingStation", tier.Station, "Crafting station that must be nearby to build them (piece_workbench, forge, blackforge...). Empty = none."),
                    Requirements = cfg.Bind(section, "Requirements", tier.Requirements[LayoutDef.Single.Index], "Cost of the " + tier.Name + ", as Prefab:Amount separated by commas."),
                };
                // Stored at Number - 1, matching the lookup in Tier. This assumes tier numbers run
                // from 1 up to the count of TierDef.All.
                _tiers[tier.Number - 1] = config;
            }
        }
    }
}
