/*
 * Builds and runs an in-game panel that lists everything stored in the drawers within a configured
 * range of one Ledger, placed beside the game's inventory container. From it the player withdraws
 * items by clicking tiles or deposits carried items. Open builds a single static instance the
 * first time, from the inventory GUI's own container, button and grid cell, and reuses it
 * afterwards; Close only hides it and clears the ledger reference. Update closes the panel when
 * the inventory hides, a container opens or the player walks away. Otherwise it calls Refresh on a
 * half-second timer, or sooner when clicks, search edits, setting toggles or a language change
 * raise the _dirty flag. Refresh reads DrawerNetwork.Stock, filters it by the search text and
 * fills a pool of reusable tiles, while a settings modal switches auto-feed options in ModConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BepInEx.Configuration;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

// The Drawer Ledger — one window for everything stored in the nearby Arcade Drawers. Open it at a drawer and
// you see every item on offer at once — withdraw on click, "store everything carried here" with a button.
namespace ArcadeDrawers
{
    /// <summary>
    /// Component on the panel root that Create builds. At most one exists, held in _instance, and
    /// the internal static entry points all act on that one.
    /// </summary>
    public class LedgerPanel : MonoBehaviour
    {
        /// <summary>
        /// Seconds between automatic refreshes. Refresh resets _refreshTimer to this value, so
        /// stock changed by other players or by auto-feed appears within half a second even when
        /// _dirty is never set.
        /// </summary>
        private const float RefreshInterval = 0.5f;
        /// <summary>
        /// Distance in world units between the player and the ledger beyond which Update closes the
        /// panel.
        /// </summary>
        private const float CloseDistance = 5f;

        /// <summary>
        /// Built the first time Open runs and kept afterwards. Close hides it rather than
        /// destroying it, so later opens reuse the same UI objects and tile pool.
        /// </summary>
        private static LedgerPanel _instance;

        /// <summary>
        /// The ledger the panel was opened at. Null means closed. Its position is the center for
        /// every stock query, withdrawal and deposit.
        /// </summary>
        private Ledger _ledger;

        private RectTransform _panelRect;
        private ScrollRect _scrollRect;
        private TMP_Text _title;
        private TMP_Text _status;
        private TMP_Text _hint;
        private TMP_Text _empty;
        /// <summary>
        /// These handles point into the cloned game buttons. They stay null when the inventory GUI
        /// has no stack-all button to clone, which is why every later use checks them first.
        /// </summary>
        private TMP_Text _storeAllBtnText;
        private UITooltip _storeAllTooltip;

        private TMP_Text _autoFeedBtnText;
        private Image _autoFeedBtnImg;
        private Outline _autoFeedBtnOutline;

        /// <summary>
        /// Kept separately so Refresh can translate the placeholder again after a language change.
        /// </summary>
        private TextMeshProUGUI _searchPlaceholder;
        private TMP_InputField _search;
        private RectTransform _content;
        /// <summary>
        /// The game's own inventory grid cell; CreateTile instantiates it once per tile.
        /// </summary>
        private GameObject _elementPrefab;

        /// <summary>
        /// Pool of tiles that only grows. Refresh hides surplus tiles instead of destroying them,
        /// so a shorter list costs nothing and a longer one only adds the difference.
        /// </summary>
        private readonly List<Tile> _tiles = new List<Tile>();
        private float _refreshTimer;
        /// <summary>
        /// Set by any action that changes what the panel should show. Update then calls Refresh on
        /// the next frame instead of waiting for the timer.
        /// </summary>
        private bool _dirty;

        // Settings sub-panel (modal) — opened by the Auto-Feed button
        private GameObject _settingsModal;
        private TMP_Text _modalTitle;

        /// <summary>
        /// Each toggle row keeps its title, description, button label, button fill and outline, so
        /// UpdateSettingsModalUI can translate and recolor it. CreateToggleRow fills these five
        /// fields through out parameters.
        /// </summary>
        private TMP_Text _masterTitle;
        private TMP_Text _masterDesc;
        private TMP_Text _masterBtnText;
        private Image _masterBtnImg;
        private Outline _masterBtnOutline;

        private TMP_Text _woodTitle;
        private TMP_Text _woodDesc;
        private TMP_Text _woodBtnText;
        private Image _woodBtnImg;
        private Outline _woodBtnOutline;

        private TMP_Text _allowedWoodsTitle;
        private TMP_Text _allowedWoodsDesc;
        /// <summary>
        /// Filled by BuildAutoFeedModal with one entry per WoodPrefabs name. UpdateSettingsModalUI
        /// recolors each entry from the kiln blacklist.
        /// </summary>
        private readonly List<WoodButton> _woodButtons = new List<WoodButton>();
        /// <summary>
        /// The order of this array sets the left-to-right order of the wood buttons in the modal.
        /// </summary>
        private static readonly string[] WoodPrefabs = new[] { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood" };

        /// <summary>
        /// The references needed to repaint one wood button, plus the prefab name that button
        /// toggles.
        /// </summary>
        private class WoodButton
        {
            internal string Prefab;
            internal Image Background;
            internal Outline Outline;
            internal Image Icon;
            internal TMP_Text Badge;
            internal UITooltip Tooltip;
        }

        private TMP_Text _oreTitle;
        private TMP_Text _oreDesc;
        private TMP_Text _oreBtnText;
        private Image _oreBtnImg;
        private Outline _oreBtnOutline;

        private TMP_Text _coalTitle;
        private TMP_Text _coalDesc;
        private TMP_Text _coalBtnText;
        private Image _coalBtnImg;
        private Outline _coalBtnOutline;

        private TMP_Text _modalInfo;

        /// <summary>
        /// True only while a ledger is set and the panel object is active. Close clears both.
        /// </summary>
        internal static bool IsOpen => _instance != null && _instance._ledger != null && _instance.gameObject.activeSelf;

        /// <summary>
        /// Copied from the search field's focus every frame in Update and reset to false in
        /// OnDisable, so it cannot stay true after the panel hides.
        /// </summary>
        internal static bool SearchFocused { get; private set; }

        /// <summary>
        /// Zero when no ledger is set. Every caller checks _ledger before using it.
        /// </summary>
        private Vector3 Center => _ledger == null ? Vector3.zero : _ledger.transform.position;

        /// <summary>
        /// Returns without showing anything when the inventory GUI does not exist yet or when
        /// building the panel throws. In the second case the error is logged and _instance stays
        /// null, so the next Open tries to build it again.
        /// </summary>
        internal static void Open(Ledger ledger)
        {
            var gui = InventoryGui.instance;
            if (gui == null) return;

            if (_instance == null)
            {
                try { _instance = Create(gui); }
                catch (Exception e) { ArcadeDrawersPlugin.Log.LogError($"Could not build the ledger panel: {e}"); return; }
            }

            _instance._ledger = ledger;
            // Opens the game inventory with no container, so the player's own grid shows next to
            // the panel. Update closes the panel again if the inventory hides or a container
            // opens.
            gui.Show(null, 1);
            _instance.gameObject.SetActive(true);
            // A modal left open from an earlier session is hidden, so the ledger always opens on
            // its item grid.
            if (_instance._settingsModal != null)
            {
                _instance._settingsModal.SetActive(false);
            }
            // Refresh runs at once so the first frame already shows this ledger's stock and not
            // the previous one's.
            _instance._dirty = true;
            _instance.Refresh();
        }

        /// <summary>
        /// Does nothing when the panel was never built. Clearing _ledger first makes IsOpen false
        /// and turns StoreStack and tile clicks into no-ops.
        /// </summary>
        internal static void Close()
        {
            if (_instance == null) return;
            _instance._ledger = null;
            // Takes focus away from the search field so typed keys stop going to a hidden input.
            if (_instance._search != null) _instance._search.DeactivateInputField();
            if (_instance._settingsModal != null) _instance._settingsModal.SetActive(false);
            _instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Create adds this component to an inactive object, so Awake first runs when Open
        /// activates the panel. Only then are _panelRect and the language subscription set up.
        /// </summary>
        private void Awake()
        {
            _panelRect = (RectTransform)transform;
            ModConfig.OnLanguageChanged += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            ModConfig.OnLanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// Only marks the panel dirty. The actual translation happens in Refresh, which rewrites
        /// every label.
        /// </summary>
        private void OnLanguageChanged()
        {
            _dirty = true;
        }

        private void OnDisable()
        {
            SearchFocused = false;
        }

        /// <summary>
        /// Unity calls this only while the panel is active. The close check comes first, so nothing
        /// else runs in a frame where the player has left, closed the inventory or opened a
        /// container.
        /// </summary>
        private void Update()
        {
            var player = Player.m_localPlayer;
            if (_ledger == null || player == null || !InventoryGui.IsVisible() || InventoryGui.instance.IsContainerOpen() ||
                Vector3.Distance(player.transform.position, _ledger.transform.position) > CloseDistance)
            {
                Close();
                return;
            }

            // The wheel is applied by hand, and only while the mouse is over the panel. A wheel
            // value of 0.1 moves the normalized position by 0.022. Clamp01 keeps the position
            // between 0 (bottom) and 1 (top).
            var scroll = Input.GetAxis("Mouse ScrollWheel");
            if (Mathf.Abs(scroll) > 0.0001f && _scrollRect != null && _panelRect != null && RectTransformUtility.RectangleContainsScreenPoint(_panelRect, Input.mousePosition))
            {
                _scrollRect.verticalNormalizedPosition = Mathf.Clamp01(_scrollRect.verticalNormalizedPosition + scroll * 0.22f);
            }

            SearchFocused = _search != null && _search.isFocused;

            // The timer counts down by frame time. A dirty flag forces an early refresh, and in
            // either case Refresh restarts the timer.
            _refreshTimer -= Time.deltaTime;
            if (_dirty || _refreshTimer <= 0f) Refresh();
        }

        // --- contents -----------------------------------------------------------------------

        private void Refresh()
        {
            // The flag and timer are reset before the ledger check, so a panel without a ledger
            // waits for the next interval instead of retrying every frame.
            _dirty = false;
            _refreshTimer = RefreshInterval;
            if (_ledger == null) return;

            var range = ModConfig.LedgerRange.Value;
            // Stock returns entries that each carry a total Count and a Compartments count. It
            // also returns the number of drawers in range and their free slots, both used in the
            // status line.
            var all = DrawerNetwork.Stock(Center, range, out var drawerCount, out var freeSlots);

            // An empty or whitespace-only search shows the full list unchanged. Otherwise an entry
            // matches when the filter appears in its localized name (case ignored, current
            // culture) or in its prefab name (case ignored, ordinal). For example, "wood" matches
            // prefab "FineWood" whatever the localized name is.
            var filter = (_search.text ?? string.Empty).Trim();
            var shown = filter.Length == 0
                ? all
                : all.Where(e => e.LocalName.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0
                              || e.Prefab.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                     .ToList();

            _title.text = "❖ " + Loc.T("LedgerName").ToUpper() + " ❖";
            bool bulgarian = Loc.IsBulgarian;
            // The badge reports auto-feed settings. It is red when the master switch is off.
            // Otherwise it is a gold list of the individual feeds that are off, joined by bullets,
            // such as "Wood: OFF • Coal: OFF". It is empty when every feed is on.
            string badge = "";
            if (!ModConfig.AutoFeedSmelters.Value)
            {
                badge = "   <color=#FF5555><b>[" + Loc.T("AutoFeedOffBadge") + "]</b></color>";
            }
            else
            {
                var disabled = new List<string>();
                if (!ModConfig.AutoFeedWood.Value) disabled.Add(bulgarian ? "Дърва: ИЗКЛ" : "Wood: OFF");
                if (!ModConfig.AutoFeedOre.Value) disabled.Add(bulgarian ? "Руда: ИЗКЛ" : "Ore: OFF");
                if (!ModConfig.AutoFeedCoal.Value) disabled.Add(bulgarian ? "Гориво: ИЗКЛ" : "Coal: OFF");
                if (disabled.Count > 0)
                {
                    badge = "   <color=#E2B052>[" + string.Join(" • ", disabled) + "]</color>";
                }
            }

            // The item total sums all entries, not just the filtered ones, so the status line
            // stays the same while searching.
            _status.text = Loc.T("StatusText", drawerCount, ItemInfo.ShortCount(all.Sum(e => e.Count)), freeSlots) + badge;

            // Fixed labels are assigned again on every refresh, so a language change reaches them
            // without rebuilding the panel.
            if (_hint != null)
            {
                _hint.text = Loc.T("LedgerHintFooter");
            }

            if (_storeAllBtnText != null)
            {
                _storeAllBtnText.text = Loc.T("StoreAllBtn");
            }
            if (_autoFeedBtnText != null)
            {
                _autoFeedBtnText.text = Loc.T("AutoFeedBtn");
            }
            if (_storeAllTooltip != null)
            {
                _storeAllTooltip.m_topic = Loc.T("StoreAllTooltipTitle");
                _storeAllTooltip.m_text = Loc.T("StoreAllTooltipDesc");
            }
            if (_searchPlaceholder != null)
            {
                _searchPlaceholder.text = Loc.T("SearchPlaceholder");
            }
            // The auto-feed button's tint follows the master switch: warm brown with a gold
            // outline when on, dull red when off.
            if (_autoFeedBtnImg != null)
            {
                _autoFeedBtnImg.color = ModConfig.AutoFeedSmelters.Value
                    ? new Color(0.24f, 0.14f, 0.08f, 0.98f)
                    : new Color(0.20f, 0.10f, 0.10f, 0.98f);
            }
            if (_autoFeedBtnOutline != null)
            {
                _autoFeedBtnOutline.effectColor = ModConfig.AutoFeedSmelters.Value
                    ? new Color(0.95f, 0.65f, 0.20f, 0.85f)
                    : new Color(0.70f, 0.30f, 0.30f, 0.70f);
            }

            // The modal is repainted only while it is visible. ToggleSettingsModal repaints it at
            // the moment it opens.
            if (_settingsModal != null && _settingsModal.activeSelf)
            {
                UpdateSettingsModalUI();
            }

            // Picks one empty-state message, checked in this order: no drawers in range, all
            // drawers empty, nothing matches the search. Otherwise the text is cleared so it does
            // not cover the tiles.
            _empty.text = drawerCount == 0
                ? Loc.T("NoDrawersInRange", range)
                : all.Count == 0 ? Loc.T("DrawersEmpty")
                : shown.Count == 0 ? Loc.T("NothingMatches")
                : string.Empty;

            while (_tiles.Count < shown.Count) _tiles.Add(CreateTile());
            // The pool has already been grown to the shown count. Tile i shows entry i, and tiles
            // past the end are hidden with their Entry cleared, so clicking a stale tile does
            // nothing. With 12 pooled tiles and 5 matches, tiles 5 to 11 are hidden.
            for (var i = 0; i < _tiles.Count; i++)
            {
                var tile = _tiles[i];
                if (i >= shown.Count)
                {
                    tile.Entry = null;
                    tile.Go.SetActive(false);
                    continue;
                }
                tile.Go.SetActive(true);
                Show(tile, shown[i]);
            }
        }

        /// <summary>
        /// Fills one tile from a stock entry. Every visual property is set each time because a
        /// pooled tile may have shown a different item before.
        /// </summary>
        private static void Show(Tile tile, StockEntry entry)
        {
            tile.Entry = entry;
            var element = tile.Element;
            var shared = entry.Drop.m_itemData.m_shared;

            if (element.m_icon != null)
            {
                element.m_icon.enabled = true;
                element.m_icon.sprite = entry.Drop.m_itemData.GetIcon();
                element.m_icon.color = Color.white;
            }
            if (element.m_amount != null)
            {
                element.m_amount.enabled = true;
                element.m_amount.text = ItemInfo.ShortCount(entry.Count);
                element.m_amount.color = new Color(1f, 0.98f, 0.92f);
            }
            if (element.m_noteleport != null)
            {
                // The no-teleport marker shows for items that cannot be teleported, unless the
                // world has the TeleportAll global key. When there is no zone system, the marker
                // is shown.
                element.m_noteleport.enabled = !shared.m_teleportable && (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll));
            }

            // Reset the button tint
            if (element.m_button != null && element.m_button.image != null)
            {
                element.m_button.image.color = Color.white;
            }

            // Apply standard background color to the tile
            var bg = tile.Go.GetComponent<Image>();
            if (bg != null)
            {
                bg.color = new Color(0.12f, 0.12f, 0.12f, 0.95f);
            }

            // Populate tooltip with withdrawal options
            if (element.m_tooltip != null)
            {
                bool bulgarian = Loc.IsBulgarian;
                // Plural suffix for HintClick. One compartment gives nothing ("чекмедже", "drawer"),
                // more gives Bulgarian "та" ("чекмеджета") or English "s".
                var stackWord = entry.Compartments == 1 ? "" : (bulgarian ? "та" : "s");
                // The tooltip title is the item's shared name. HintClick receives the total count,
                // the compartment count and the plural suffix chosen above.
                element.m_tooltip.Set(shared.m_name, Loc.T("HintClick", entry.Count, entry.Compartments, stackWord), null);
            }
        }

        /// <summary>
        /// Left click asks for one full stack (the item's max stack size), shift plus left click
        /// asks for everything, and right click asks for one. The request is then capped by the
        /// room in the player's inventory. For a max stack of 50 with room for 30, a left click
        /// withdraws 30.
        /// </summary>
        private void OnTileClicked(Tile tile, bool right)
        {
            var player = Player.m_localPlayer;
            if (tile.Entry == null || player == null || _ledger == null) return;

            var drop = tile.Entry.Drop;
            var inventory = player.GetInventory();

            // ItemInfo.Room gives the room for this drop and its data. Zero or less stops here
            // with the game's inventory-full message before any drawer is touched.
            var room = ItemInfo.Room(inventory, drop, tile.Entry.Data);
            if (room <= 0)
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return;
            }

            int requested;
            if (right)
            {
                requested = 1;
            }
            else
            {
                var stack = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                // int.MaxValue asks for the whole stock. The Min with room below brings it back to
                // what fits.
                requested = stack ? int.MaxValue : drop.m_itemData.m_shared.m_maxStackSize;
            }
            var amount = Mathf.Min(requested, room);
            if (amount <= 0)
            {
                player.Message(MessageHud.MessageType.Center, "$inventory_full");
                return;
            }

            // Withdraw pulls from drawers within range of the ledger and returns how many moved.
            // Only a positive count plays the effect, but the panel is marked dirty either way so
            // the counts update.
            var moved = DrawerNetwork.Withdraw(tile.Entry.Prefab, tile.Entry.Data, amount, Center, ModConfig.LedgerRange.Value);

            if (moved > 0)
            {
                PlayMoveEffect();
            }
            _dirty = true;
        }

        /// <summary>
        /// Deposits every storable inventory item into drawers in range. When the config says so,
        /// the hotbar row is left alone. The loop runs over a copy of the item list because
        /// RemoveItem changes the inventory during it.
        /// </summary>
        private void StoreAll()
        {
            var player = Player.m_localPlayer;
            if (player == null || _ledger == null) return;

            var inventory = player.GetInventory();
            var moved = 0;

            foreach (var item in inventory.GetAllItems().ToList())
            {
                if (!ItemInfo.CanStore(item)) continue;
                if (ModConfig.StoreAllSkipsHotbar.Value && item.m_gridPos.y == 0) continue;  // row 0 = hotbar

                var key = ItemInfo.DataKey(item);
                // StoreAll passes useFree: false, where StoreStack passes true.
                var deposited = DrawerNetwork.Deposit(item.m_dropPrefab.name, key, item.m_stack, Center, ModConfig.LedgerRange.Value, useFree: false, overflow: Delivery.Return);

                // Only the amount Deposit reports is removed from the inventory, so a partial
                // deposit leaves the rest of the stack with the player.
                if (deposited > 0)
                {
                    inventory.RemoveItem(item, deposited);
                    moved += deposited;
                }
            }

            // The summary message counts items moved across all stacks. It shows once for the
            // whole operation, not once per stack.
            if (moved > 0)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("StoredCount", moved));
                PlayMoveEffect();
            }
            else
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("NoDrawerHolds"));
            }
            _dirty = true;
        }

        /// <summary>
        /// Static entry for storing one inventory stack while the panel is open. It does nothing
        /// unless a panel with a ledger exists. It reports each failure: an equipped item gets an
        /// unequip message, any other item that cannot be stored gets a stackable-only message, and
        /// a zero deposit gets a no-room message.
        /// </summary>
        internal static void StoreStack(ItemDrop.ItemData item)
        {
            var player = Player.m_localPlayer;
            if (_instance == null || _instance._ledger == null || player == null || item == null) return;

            if (!ItemInfo.CanStore(item))
            {
                player.Message(MessageHud.MessageType.Center, item.m_equipped ? Loc.T("MsgUnequipFirst") : Loc.T("MsgOnlyStackable"));
                return;
            }

            var key = ItemInfo.DataKey(item);
            var deposited = DrawerNetwork.Deposit(item.m_dropPrefab.name, key, item.m_stack, _instance.Center, ModConfig.LedgerRange.Value, useFree: true, overflow: Delivery.Return);
            if (deposited <= 0)
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("MsgNoRoomDrawer"));
                return;
            }

            // Removes only what went into the drawers, so a stack that only partly fits stays
            // partly in the inventory.
            player.GetInventory().RemoveItem(item, deposited);
            _instance.PlayMoveEffect();
            _instance._dirty = true;
        }

        /// <summary>
        /// Plays the inventory GUI's move-item effect at the GUI's position. It is skipped when the
        /// GUI or its effect is missing.
        /// </summary>
        private void PlayMoveEffect()
        {
            var gui = InventoryGui.instance;
            if (gui != null && gui.m_moveItemEffects != null)
            {
                gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// Flips the modal's visibility. It repaints only when the modal becomes visible, so the
        /// toggle states match the current config at that moment.
        /// </summary>
        private void ToggleSettingsModal()
        {
            if (_settingsModal != null)
            {
                var next = !_settingsModal.activeSelf;
                _settingsModal.SetActive(next);
                if (next) UpdateSettingsModalUI();
            }
        }

        /// <summary>
        /// Rewrites every modal label in the current language and recolors each toggle and wood
        /// button from ModConfig. It runs after every click in the modal and from Refresh while the
        /// modal is open, so config changed elsewhere also appears within one refresh interval.
        /// </summary>
        private void UpdateSettingsModalUI()
        {
            if (_modalTitle != null) _modalTitle.text = "❖ " + Loc.T("AutoFeedModalTitle").ToUpper() + " ❖";
            if (_masterTitle != null) _masterTitle.text = Loc.T("AutoFeedMasterTitle");
            if (_masterDesc != null) _masterDesc.text = Loc.T("AutoFeedMasterDesc");

            if (_woodTitle != null) _woodTitle.text = Loc.T("AutoFeedWoodTitle");
            if (_woodDesc != null) _woodDesc.text = Loc.T("AutoFeedWoodDesc");

            if (_allowedWoodsTitle != null) _allowedWoodsTitle.text = Loc.T("AutoFeedAllowedWoodsTitle");
            if (_allowedWoodsDesc != null) _allowedWoodsDesc.text = Loc.T("AutoFeedAllowedWoodsDesc");

            if (_oreTitle != null) _oreTitle.text = Loc.T("AutoFeedOreTitle");
            if (_oreDesc != null) _oreDesc.text = Loc.T("AutoFeedOreDesc");

            if (_coalTitle != null) _coalTitle.text = Loc.T("AutoFeedCoalTitle");
            if (_coalDesc != null) _coalDesc.text = Loc.T("AutoFeedCoalDesc");

            SetToggleVisual(ModConfig.AutoFeedSmelters.Value, _masterBtnText, _masterBtnImg, _masterBtnOutline);
            SetToggleVisual(ModConfig.AutoFeedWood.Value, _woodBtnText, _woodBtnImg, _woodBtnOutline);
            foreach (var wb in _woodButtons)
            {
                // A blacklisted wood gets a red frame, a dimmed half-transparent icon and a cross
                // badge. An allowed wood gets green and a check mark. The tooltip names the item
                // in both cases.
                bool isBlacklisted = ModConfig.IsWoodKilnBlacklisted(wb.Prefab);
                var drop = ItemInfo.Get(wb.Prefab);
                // When no Blackwood item is found, the Ashwood item supplies the name and icon for
                // that button.
                if (drop == null && wb.Prefab == "Blackwood") drop = ItemInfo.Get("Ashwood");
                if (drop == null && wb.Prefab == "Ashwood") drop = ItemInfo.Get("Blackwood");
                // When no item is found, the prefab name itself is used as the label.
                var itemName = drop != null && drop.m_itemData != null ? ItemInfo.Localize(drop.m_itemData.m_shared.m_name) : wb.Prefab;

                // The icon is filled in only while it is still empty. This covers buttons whose
                // item could not be found when the modal was built.
                if (wb.Icon != null && drop != null && drop.m_itemData != null && wb.Icon.sprite == null)
                {
                    wb.Icon.sprite = drop.m_itemData.GetIcon();
                }

                if (isBlacklisted)
                {
                    if (wb.Background != null) wb.Background.color = new Color(0.28f, 0.10f, 0.10f, 0.95f);
                    if (wb.Outline != null) wb.Outline.effectColor = new Color(0.9f, 0.3f, 0.3f, 0.95f);
                    if (wb.Icon != null) wb.Icon.color = new Color(0.65f, 0.65f, 0.65f, 0.5f);
                    if (wb.Badge != null) { wb.Badge.text = "✕"; wb.Badge.color = new Color(1f, 0.35f, 0.35f); }
                    if (wb.Tooltip != null) { wb.Tooltip.m_topic = itemName; wb.Tooltip.m_text = Loc.T("WoodProtectedTooltip", itemName); }
                }
                else
                {
                    if (wb.Background != null) wb.Background.color = new Color(0.10f, 0.28f, 0.14f, 0.95f);
                    if (wb.Outline != null) wb.Outline.effectColor = new Color(0.35f, 0.9f, 0.45f, 0.95f);
                    if (wb.Icon != null) wb.Icon.color = Color.white;
                    if (wb.Badge != null) { wb.Badge.text = "✓"; wb.Badge.color = new Color(0.4f, 0.95f, 0.5f); }
                    if (wb.Tooltip != null) { wb.Tooltip.m_topic = itemName; wb.Tooltip.m_text = Loc.T("WoodAllowedTooltip", itemName); }
                }
            }
            SetToggleVisual(ModConfig.AutoFeedOre.Value, _oreBtnText, _oreBtnImg, _oreBtnOutline);
            SetToggleVisual(ModConfig.AutoFeedCoal.Value, _coalBtnText, _coalBtnImg, _coalBtnOutline);

            // Shows the range rounded to whole units and the wood and ore reserves. The Bulgarian
            // and English versions of this line are written out here and not taken from Loc.
            if (_modalInfo != null)
            {
                if (Loc.IsBulgarian)
                {
                    _modalInfo.text = $"Радиус: <b>{ModConfig.AutoFeedRange.Value:0}м</b>   •   Резерв дърва: <b>{ModConfig.AutoFeedReserveWood.Value}</b>   •   Резерв руда: <b>{ModConfig.AutoFeedReserveOre.Value}</b>";
                }
                else
                {
                    _modalInfo.text = $"Range: <b>{ModConfig.AutoFeedRange.Value:0}m</b>   •   Wood Reserve: <b>{ModConfig.AutoFeedReserveWood.Value}</b>   •   Ore Reserve: <b>{ModConfig.AutoFeedReserveOre.Value}</b>";
                }
            }
        }

        /// <summary>
        /// Shared painter for the four toggle rows. When on, the label reads Enabled and the label,
        /// fill and outline are green; when off, it reads Disabled and they are red. Any null part
        /// is skipped.
        /// </summary>
        private static void SetToggleVisual(bool enabled, TMP_Text text, Image img, Outline outline)
        {
            if (text != null)
            {
                text.text = enabled ? "[ " + Loc.T("StateEnabled") + " ]" : "[ " + Loc.T("StateDisabled") + " ]";
                text.color = enabled ? new Color(0.4f, 0.95f, 0.5f) : new Color(0.95f, 0.4f, 0.4f);
            }
            if (img != null)
            {
                img.color = enabled ? new Color(0.12f, 0.32f, 0.15f, 0.95f) : new Color(0.32f, 0.12f, 0.12f, 0.95f);
            }
            if (outline != null)
            {
                outline.effectColor = enabled ? new Color(0.35f, 0.9f, 0.45f, 0.85f) : new Color(0.9f, 0.35f, 0.35f, 0.85f);
            }
        }

        // --- building the panel ------------------------------------------------------------

        private static LedgerPanel Create(InventoryGui gui)
        {
            // Builds the whole panel as a sibling of the game's container, copying its parent,
            // anchors and scale so the panel lines up with the inventory.
            var container = gui.m_container;

            var go = new GameObject("ArcadeDrawers_LedgerPanel", typeof(RectTransform));
            // The root stays inactive while it is built, so nothing shows and no component on it
            // runs until Open activates it.
            go.SetActive(false);
            var rt = (RectTransform)go.transform;
            rt.SetParent(container.parent, false);
            rt.anchorMin = container.anchorMin;
            rt.anchorMax = container.anchorMax;
            rt.pivot = new Vector2(0f, 1f);

            // Align the left edge with the game's container
            float offsetX = 16f;
            // The container's anchored position is where its pivot sits, so subtracting width ×
            // pivot.x gives its left edge. For a 500-wide container at x = 300 with pivot 0.5, the
            // left edge is 50; the result is then raised to at least 16.
            if (container != null)
            {
                var left = container.anchoredPosition.x;
                if (container.pivot.x > 0.05f)
                {
                    left -= container.sizeDelta.x * container.pivot.x;
                }
                offsetX = Mathf.Max(offsetX, left);
            }

            // Keep the top edge aligned with the game's container
            float posY = container != null ? container.anchoredPosition.y : 0f;
            // In the same way, the top edge is the pivot's y plus height × (1 − pivot.y), and a
            // pivot already at the top is used as it is. For a 400-high container at y = −100 with
            // pivot 0.5, the panel's top sits at 100.
            if (container != null && container.pivot.y < 0.95f)
            {
                posY += container.sizeDelta.y * (1f - container.pivot.y);
            }
            rt.anchoredPosition = new Vector2(offsetX, posY);
            rt.localScale = container != null ? container.localScale : Vector3.one;

            // The panel has a fixed size. The header, controls, status, scroll area and footer
            // offsets below are all measured inside these 576 × 380 pixels.
            float panelWidth = 576f;
            float panelHeight = 380f;
            rt.sizeDelta = new Vector2(panelWidth, panelHeight);

            // Mirror the game's inventory container backdrop
            var bg = go.AddComponent<Image>();
            var vanillaBg = container != null ? container.GetComponent<Image>() : null;
            // Uses the container's backdrop sprite when it has one, darkened to near black.
            // Otherwise it falls back to a plain dark fill.
            if (vanillaBg != null && vanillaBg.sprite != null)
            {
                bg.sprite = vanillaBg.sprite;
                bg.type = vanillaBg.type;
                bg.color = new Color(0.12f, 0.12f, 0.12f, 0.98f);
            }
            else
            {
                bg.color = new Color(0.08f, 0.07f, 0.06f, 0.98f);
            }
            var panelOutline = go.AddComponent<Outline>();
            panelOutline.effectColor = new Color(0.70f, 0.55f, 0.25f, 0.80f);
            panelOutline.effectDistance = new Vector2(1.5f, -1.5f);

            var panel = go.AddComponent<LedgerPanel>();
            // Uses the font of the container name so the text matches the game's. Fonts.Numbers is
            // the fallback.
            var font = gui.m_containerName != null ? gui.m_containerName.font : Fonts.Numbers;

            // --- Header bar ---
            var header = new GameObject("header_bar", typeof(RectTransform), typeof(Image));
            header.transform.SetParent(rt, false);
            var hrt = (RectTransform)header.transform;
            hrt.anchorMin = new Vector2(0f, 1f);
            hrt.anchorMax = new Vector2(1f, 1f);
            hrt.pivot = new Vector2(0.5f, 1f);
            hrt.anchoredPosition = Vector2.zero;
            hrt.sizeDelta = new Vector2(0f, 36f);
            header.GetComponent<Image>().color = new Color(0.14f, 0.11f, 0.08f, 0.95f);

            // Header bottom separator
            var headerOutline = header.AddComponent<Outline>();
            headerOutline.effectColor = new Color(0.55f, 0.42f, 0.20f, 0.50f);
            headerOutline.effectDistance = new Vector2(0f, -1f);

            // Drag the whole panel by its header
            var dragger = header.AddComponent<PanelDragger>();
            // Init receives the panel root, so dragging the header moves the whole panel,
            // including the modal.
            dragger.Init(rt);

            panel._title = Text(hrt, "title", font, 18f, new Color(0.96f, 0.82f, 0.40f), TextAlignmentOptions.Center);
            panel._title.fontStyle = FontStyles.Bold;
            Place(panel._title.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(460f, 30f));
            panel._title.rectTransform.pivot = new Vector2(0.5f, 0.5f);

            // Close button in header
            var close = new GameObject("close_btn", typeof(RectTransform), typeof(Image), typeof(Button));
            close.transform.SetParent(hrt, false);
            var ct = (RectTransform)close.transform;
            Place(ct, new Vector2(1f, 0.5f), new Vector2(-8f, 0f), new Vector2(24f, 24f));
            ct.pivot = new Vector2(1f, 0.5f);
            close.GetComponent<Image>().color = new Color(0.24f, 0.10f, 0.08f, 0.90f);
            var closeBtn = close.GetComponent<Button>();
            // Wired to the static Close, so the X hides the panel the same way walking away does.
            closeBtn.onClick.AddListener(Close);

            var closeX = Text(ct, "x", font, 14f, new Color(0.95f, 0.85f, 0.7f), TextAlignmentOptions.Center);
            closeX.text = "X";
            Stretch(closeX.rectTransform, Vector2.zero, Vector2.zero);

            // --- Controls bar (below header) ---
            var controlsBar = new GameObject("controls_bar", typeof(RectTransform));
            controlsBar.transform.SetParent(rt, false);
            var cbrt = (RectTransform)controlsBar.transform;
            cbrt.anchorMin = new Vector2(0f, 1f);
            cbrt.anchorMax = new Vector2(1f, 1f);
            cbrt.pivot = new Vector2(0.5f, 1f);
            // The controls bar starts 38 pixels below the top, just under the 36-pixel header.
            cbrt.anchoredPosition = new Vector2(0f, -38f);
            cbrt.sizeDelta = new Vector2(0f, 32f);

            panel._search = SearchField(cbrt, font, out panel._searchPlaceholder);
            var searchRt = (RectTransform)panel._search.transform;
            searchRt.anchorMin = new Vector2(0f, 0.5f);
            searchRt.anchorMax = new Vector2(0f, 0.5f);
            searchRt.pivot = new Vector2(0f, 0.5f);
            searchRt.sizeDelta = new Vector2(185f, 28f);
            searchRt.anchoredPosition = new Vector2(12f, 0f);
            // Every edit to the search text marks the panel dirty, so the filter applies on the
            // next frame.
            panel._search.onValueChanged.AddListener(_ => panel._dirty = true);

            // Both cloned buttons are 114 wide and anchored to the right. Store all sits 12 pixels
            // from the edge and Auto-Feed 136 pixels, which leaves a 10-pixel gap (12 + 114 + 10 =
            // 136).
            float buttonWidth = 114f;

            // Auto-Feed Settings button (styled gold, opens modal)
            if (gui.m_stackAllButton != null)
            {
                // The game's stack-all button is cloned for its look. Its Localize components are
                // destroyed so they do not rewrite the label set here.
                var autoFeedObj = Object.Instantiate(gui.m_stackAllButton.gameObject, cbrt);
                autoFeedObj.name = "autofeed_btn";
                var monos = autoFeedObj.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var mono in monos.Where(c => c.GetType().Name == "Localize").ToList())
                {
                    Object.DestroyImmediate(mono);
                }

                panel._autoFeedBtnImg = autoFeedObj.GetComponent<Image>();
                if (panel._autoFeedBtnImg != null)
                {
                    panel._autoFeedBtnImg.color = new Color(0.24f, 0.14f, 0.08f, 0.98f);
                }
                panel._autoFeedBtnOutline = autoFeedObj.AddComponent<Outline>();
                panel._autoFeedBtnOutline.effectColor = new Color(0.95f, 0.65f, 0.20f, 0.85f);
                panel._autoFeedBtnOutline.effectDistance = new Vector2(1.5f, -1.5f);
                var btn = autoFeedObj.GetComponent<Button>();
                // A fresh click event replaces the one copied from the game button, so the clone
                // runs only this panel's action.
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(panel.ToggleSettingsModal);
                btn.interactable = true;

                panel._autoFeedBtnText = autoFeedObj.GetComponentInChildren<TMP_Text>(true);
                if (panel._autoFeedBtnText != null)
                {
                    panel._autoFeedBtnText.text = Loc.T("AutoFeedBtn");
                    panel._autoFeedBtnText.color = new Color(1f, 0.88f, 0.50f);
                    panel._autoFeedBtnText.fontStyle = FontStyles.Bold;
                    panel._autoFeedBtnText.fontSize = 12.5f;
                }

                var autoFeedRt = (RectTransform)autoFeedObj.transform;
                autoFeedRt.anchorMin = new Vector2(1f, 0.5f);
                autoFeedRt.anchorMax = new Vector2(1f, 0.5f);
                autoFeedRt.pivot = new Vector2(1f, 0.5f);
                autoFeedRt.sizeDelta = new Vector2(buttonWidth, 28f);
                autoFeedRt.anchoredPosition = new Vector2(-136f, 0f);
            }

            // "Store all" button
            if (gui.m_stackAllButton != null)
            {
                var stackAllObj = Object.Instantiate(gui.m_stackAllButton.gameObject, cbrt);
                stackAllObj.name = "store_all";

                var monos = stackAllObj.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var mono in monos.Where(c => c.GetType().Name == "Localize").ToList())
                {
                    Object.DestroyImmediate(mono);
                }

                var img = stackAllObj.GetComponent<Image>();
                if (img != null)
                {
                    img.color = new Color(0.30f, 0.18f, 0.08f, 0.98f);
                }

                var outline = stackAllObj.AddComponent<Outline>();
                outline.effectColor = new Color(0.95f, 0.75f, 0.30f, 0.90f);
                outline.effectDistance = new Vector2(1.5f, -1.5f);

                var btn = stackAllObj.GetComponent<Button>();
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(panel.StoreAll);
                btn.interactable = true;

                panel._storeAllBtnText = stackAllObj.GetComponentInChildren<TMP_Text>(true);
                if (panel._storeAllBtnText != null)
                {
                    panel._storeAllBtnText.text = Loc.T("StoreAllBtn");
                    panel._storeAllBtnText.color = new Color(1f, 0.95f, 0.70f);
                    panel._storeAllBtnText.fontStyle = FontStyles.Bold;
                    panel._storeAllBtnText.fontSize = 12.5f;
                }

                // Reuses the tooltip component cloned from the game button, if there is one, and
                // gives it the store-all text.
                panel._storeAllTooltip = stackAllObj.GetComponent<UITooltip>();
                if (panel._storeAllTooltip != null)
                {
                    panel._storeAllTooltip.m_topic = Loc.T("StoreAllTooltipTitle");
                    panel._storeAllTooltip.m_text = Loc.T("StoreAllTooltipDesc");
                }

                var storeAllRt = (RectTransform)stackAllObj.transform;
                storeAllRt.anchorMin = new Vector2(1f, 0.5f);
                storeAllRt.anchorMax = new Vector2(1f, 0.5f);
                storeAllRt.pivot = new Vector2(1f, 0.5f);
                storeAllRt.sizeDelta = new Vector2(buttonWidth, 28f);
                storeAllRt.anchoredPosition = new Vector2(-12f, 0f);
            }

            // Status text (below controls)
            panel._status = Text(rt, "status", font, 12.5f, new Color(0.85f, 0.82f, 0.75f), TextAlignmentOptions.Left);
            // The status line starts 73 pixels down, below the controls bar, which ends at 70.
            Place(panel._status.rectTransform, new Vector2(0f, 1f), new Vector2(12f, -73f), new Vector2(panelWidth - 24f, 20f));
            panel._status.rectTransform.pivot = new Vector2(0f, 1f);

            // --- Footer bar ---
            var footerBar = new GameObject("footer_bar", typeof(RectTransform), typeof(Image));
            footerBar.transform.SetParent(rt, false);
            var fbrt = (RectTransform)footerBar.transform;
            fbrt.anchorMin = new Vector2(0f, 0f);
            fbrt.anchorMax = new Vector2(1f, 0f);
            fbrt.pivot = new Vector2(0.5f, 0f);
            fbrt.anchoredPosition = Vector2.zero;
            fbrt.sizeDelta = new Vector2(0f, 28f);
            footerBar.GetComponent<Image>().color = new Color(0.10f, 0.08f, 0.07f, 0.95f);

            var footerOutline = footerBar.AddComponent<Outline>();
            footerOutline.effectColor = new Color(0.50f, 0.38f, 0.18f, 0.40f);
            footerOutline.effectDistance = new Vector2(0f, 1f);

            // Hint (footer)
            panel._hint = Text(rt, "hint", font, 12f, new Color(0.80f, 0.75f, 0.65f), TextAlignmentOptions.Left);
            panel._hint.text = Loc.T("LedgerHintFooter");
            Place(panel._hint.rectTransform, new Vector2(0f, 0f), new Vector2(12f, 4f), new Vector2(panelWidth - 24f, 20f));
            panel._hint.rectTransform.pivot = new Vector2(0f, 0f);

            // --- List grid ---
            panel._elementPrefab = gui.m_playerGrid.m_elementPrefab;
            var cellSize = ((RectTransform)panel._elementPrefab.transform).sizeDelta;
            if (cellSize.x < 10f) cellSize = new Vector2(64f, 64f);
            const float spacing = 4f;

            // The scroll area fills the panel between the footer and the status line. The
            // empty-state text below uses the same insets, so both occupy the same rectangle.
            var scrollGo = new GameObject("scroll", typeof(RectTransform), typeof(ScrollRect));
            var scrollRt = (RectTransform)scrollGo.transform;
            scrollRt.SetParent(rt, false);
            scrollRt.anchorMin = Vector2.zero;
            scrollRt.anchorMax = Vector2.one;
            scrollRt.offsetMin = new Vector2(10f, 30f);  // Clean bottom offset under footer bar
            scrollRt.offsetMax = new Vector2(-10f, -96f); // clean top offset below header bar and 2 status rows

            // RectMask2D clips tiles that scroll outside the viewport.
            var viewportGo = new GameObject("viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            var viewport = (RectTransform)viewportGo.transform;
            viewport.SetParent(scrollRt, false);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = Vector2.zero;
            viewport.offsetMax = new Vector2(-16f, 0f); // leaves 16px of horizontal space for the scrollbar

            var vpImg = viewportGo.GetComponent<Image>();
            vpImg.color = new Color(0f, 0f, 0f, 0.005f); // essentially transparent but receives drags
            vpImg.raycastTarget = true;

            // The content is anchored to the top and grows downward. The ContentSizeFitter sets
            // its height to the grid's preferred height, which gives the ScrollRect its scroll
            // range.
            var contentGo = new GameObject("content", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
            var content = (RectTransform)contentGo.transform;
            content.SetParent(viewport, false);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;

            var grid = contentGo.GetComponent<GridLayoutGroup>();
            grid.cellSize = cellSize;
            grid.spacing = new Vector2(spacing, spacing);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Eight fixed columns, with rows filled from the top center.
            grid.constraintCount = 8;
            grid.childAlignment = TextAnchor.UpperCenter;
            grid.padding = new RectOffset(2, 2, 4, 4);
            contentGo.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scrollRect = scrollGo.GetComponent<ScrollRect>();
            scrollRect.viewport = viewport;
            scrollRect.content = content;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            // Clamped movement with no inertia makes the list stop exactly at its ends. The wheel
            // handler in Update writes the normalized position directly.
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 45f;
            scrollRect.inertia = false;
            panel._scrollRect = scrollRect;

            // --- Custom visible scrollbar ---
            var scrollbarGo = new GameObject("scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            var scrollbarRt = (RectTransform)scrollbarGo.transform;
            scrollbarRt.SetParent(scrollRt, false);
            scrollbarRt.anchorMin = new Vector2(1f, 0f);
            scrollbarRt.anchorMax = new Vector2(1f, 1f);
            scrollbarRt.pivot = new Vector2(1f, 1f);
            scrollbarRt.sizeDelta = new Vector2(12f, 0f);
            scrollbarRt.anchoredPosition = Vector2.zero;

            var scrollbarImg = scrollbarGo.GetComponent<Image>();
            scrollbarImg.color = new Color(0.04f, 0.04f, 0.04f, 0.70f);

            var areaGo = new GameObject("sliding_area", typeof(RectTransform));
            var areaRt = (RectTransform)areaGo.transform;
            areaRt.SetParent(scrollbarRt, false);
            areaRt.anchorMin = Vector2.zero;
            areaRt.anchorMax = Vector2.one;
            areaRt.offsetMin = new Vector2(1f, 1f);
            areaRt.offsetMax = new Vector2(-1f, -1f);

            var handleGo = new GameObject("handle", typeof(RectTransform), typeof(Image));
            var handleRt = (RectTransform)handleGo.transform;
            handleRt.SetParent(areaRt, false);
            // Let the scrollbar calculate and stretch the handle dynamically
            handleRt.sizeDelta = new Vector2(0f, 30f);

            var handleImg = handleGo.GetComponent<Image>();
            handleImg.color = new Color(0.85f, 0.68f, 0.28f, 0.95f);

            // Retrieve sprites from the game's standard native scrollbar if available
            var nativeScrollbar = gui.GetComponentInChildren<Scrollbar>(true);
            if (nativeScrollbar != null)
            {
                if (nativeScrollbar.image != null && nativeScrollbar.image.sprite != null)
                {
                    scrollbarImg.sprite = nativeScrollbar.image.sprite;
                    scrollbarImg.type = nativeScrollbar.image.type;
                }
                if (nativeScrollbar.handleRect != null)
                {
                    var handleVanillaImg = nativeScrollbar.handleRect.GetComponent<Image>();
                    if (handleVanillaImg != null && handleVanillaImg.sprite != null)
                    {
                        handleImg.sprite = handleVanillaImg.sprite;
                        handleImg.type = handleVanillaImg.type;
                    }
                }
            }

            var customScrollbar = scrollbarGo.GetComponent<Scrollbar>();
            customScrollbar.handleRect = handleRt;
            customScrollbar.targetGraphic = handleImg;
            // BottomToTop makes value 1 the top, matching the ScrollRect's vertical normalized
            // position.
            customScrollbar.direction = Scrollbar.Direction.BottomToTop;

            var sbColors = customScrollbar.colors;
            sbColors.normalColor = handleImg.color;
            sbColors.highlightedColor = new Color(1f, 0.88f, 0.45f, 1f);
            sbColors.pressedColor = new Color(0.70f, 0.50f, 0.20f, 1f);
            customScrollbar.colors = sbColors;

            // The scrollbar stays visible even when the list fits without scrolling.
            scrollRect.verticalScrollbar = customScrollbar;
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;

            panel._content = content;

            // The empty-state text overlays the grid area and ignores raycasts, so clicks still
            // reach any tiles under it.
            panel._empty = Text(rt, "empty", font, 16f, new Color(0.75f, 0.70f, 0.6f), TextAlignmentOptions.Center);
            Stretch(panel._empty.rectTransform, new Vector2(10f, 30f), new Vector2(-10f, -96f));
            panel._empty.raycastTarget = false;

            // The modal is built last, so it is the panel's last child and draws over the grid and
            // bars when shown.
            BuildAutoFeedModal(panel, rt, font);

            return panel;
        }
        /// <summary>
        /// Builds the centered 530 × 360 settings dialog inside the panel. It has a header with a
        /// title and a close button, four toggle rows at fixed offsets, a wood icon row between the
        /// wood and ore toggles, and an info footer. Each click handler flips a ModConfig value,
        /// repaints the modal and marks the panel dirty so the status badge follows. The modal is
        /// left inactive.
        /// </summary>
        private static void BuildAutoFeedModal(LedgerPanel panel, RectTransform parent, TMP_FontAsset font)
        {
            // Modal background frame
            var modal = new GameObject("autofeed_modal", typeof(RectTransform), typeof(Image));
            modal.transform.SetParent(parent, false);
            var modalRt = (RectTransform)modal.transform;
            modalRt.anchorMin = new Vector2(0.5f, 0.5f);
            modalRt.anchorMax = new Vector2(0.5f, 0.5f);
            modalRt.pivot = new Vector2(0.5f, 0.5f);
            modalRt.sizeDelta = new Vector2(530f, 360f);
            modalRt.anchoredPosition = new Vector2(0f, 0f);

            var modalImg = modal.GetComponent<Image>();
            modalImg.color = new Color(0.07f, 0.06f, 0.06f, 0.98f);
            var modalOutline = modal.AddComponent<Outline>();
            modalOutline.effectColor = new Color(0.95f, 0.75f, 0.30f, 0.95f);
            modalOutline.effectDistance = new Vector2(2f, -2f);

            // Header bar of modal
            var modalHeader = new GameObject("mod_header", typeof(RectTransform), typeof(Image));
            modalHeader.transform.SetParent(modalRt, false);
            var mhRt = (RectTransform)modalHeader.transform;
            mhRt.anchorMin = new Vector2(0f, 1f);
            mhRt.anchorMax = new Vector2(1f, 1f);
            mhRt.pivot = new Vector2(0.5f, 1f);
            mhRt.anchoredPosition = Vector2.zero;
            mhRt.sizeDelta = new Vector2(0f, 36f);
            modalHeader.GetComponent<Image>().color = new Color(0.18f, 0.12f, 0.08f, 0.98f);

            panel._modalTitle = Text(mhRt, "title", font, 15f, new Color(1f, 0.88f, 0.45f), TextAlignmentOptions.Left);
            panel._modalTitle.fontStyle = FontStyles.Bold;
            Place(panel._modalTitle.rectTransform, new Vector2(0f, 0.5f), new Vector2(16f, 0f), new Vector2(380f, 30f));
            panel._modalTitle.rectTransform.pivot = new Vector2(0f, 0.5f);

            // Close button of modal
            var modalClose = new GameObject("close_btn", typeof(RectTransform), typeof(Image), typeof(Button));
            modalClose.transform.SetParent(mhRt, false);
            var mcrRt = (RectTransform)modalClose.transform;
            Place(mcrRt, new Vector2(1f, 0.5f), new Vector2(-10f, 0f), new Vector2(24f, 24f));
            mcrRt.pivot = new Vector2(1f, 0.5f);
            modalClose.GetComponent<Image>().color = new Color(0.28f, 0.10f, 0.10f, 0.90f);
            var modalCloseBtn = modalClose.GetComponent<Button>();
            // The close button calls ToggleSettingsModal; the modal is open whenever this button
            // can be clicked, so this always hides it.
            modalCloseBtn.onClick.AddListener(() => panel.ToggleSettingsModal());

            var modalCloseX = Text(mcrRt, "x", font, 14f, Color.white, TextAlignmentOptions.Center);
            modalCloseX.text = "X";
            Stretch(modalCloseX.rectTransform, Vector2.zero, Vector2.zero);

            // Row 1: Master Toggle
            CreateToggleRow(modalRt, font, -42f,
                out panel._masterTitle, out panel._masterDesc, out panel._masterBtnText, out panel._masterBtnImg, out panel._masterBtnOutline,
                () => {
                    // Writes straight to the config entry. The badge in the status line catches up
                    // on the next Refresh through _dirty.
                    ModConfig.AutoFeedSmelters.Value = !ModConfig.AutoFeedSmelters.Value;
                    panel.UpdateSettingsModalUI();
                    panel._dirty = true;
                });

            // Row 2: Wood Toggle
            CreateToggleRow(modalRt, font, -98f,
                out panel._woodTitle, out panel._woodDesc, out panel._woodBtnText, out panel._woodBtnImg, out panel._woodBtnOutline,
                () => {
                    ModConfig.AutoFeedWood.Value = !ModConfig.AutoFeedWood.Value;
                    panel.UpdateSettingsModalUI();
                    panel._dirty = true;
                });

            // --- Allowed Woods Icon Grid ---
            var woodsRow = new GameObject("wood_icons_row", typeof(RectTransform));
            woodsRow.transform.SetParent(modalRt, false);
            var wrRt = (RectTransform)woodsRow.transform;
            wrRt.anchorMin = new Vector2(0f, 1f);
            wrRt.anchorMax = new Vector2(1f, 1f);
            wrRt.pivot = new Vector2(0f, 1f);
            wrRt.sizeDelta = new Vector2(0f, 52f);
            // The wood icon row fills the slot between the wood toggle row (−98 to −150) and the
            // ore toggle row (starting at −210).
            wrRt.anchoredPosition = new Vector2(0f, -154f);

            // Label (left)
            panel._allowedWoodsTitle = Text(wrRt, "title", font, 13.5f, new Color(1f, 0.95f, 0.85f), TextAlignmentOptions.TopLeft);
            panel._allowedWoodsTitle.fontStyle = FontStyles.Bold;
            Place(panel._allowedWoodsTitle.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -3f), new Vector2(245f, 20f));
            panel._allowedWoodsTitle.rectTransform.pivot = new Vector2(0f, 1f);

            panel._allowedWoodsDesc = Text(wrRt, "desc", font, 11f, new Color(0.7f, 0.68f, 0.6f), TextAlignmentOptions.TopLeft);
            Place(panel._allowedWoodsDesc.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -24f), new Vector2(245f, 26f));
            panel._allowedWoodsDesc.rectTransform.pivot = new Vector2(0f, 1f);

            // Icon container box (right)
            var woodsIconBox = new GameObject("icons_box", typeof(RectTransform));
            woodsIconBox.transform.SetParent(wrRt, false);
            var boxRt = (RectTransform)woodsIconBox.transform;
            boxRt.anchorMin = new Vector2(1f, 0.5f);
            boxRt.anchorMax = new Vector2(1f, 0.5f);
            boxRt.pivot = new Vector2(1f, 0.5f);
            // Six 36-pixel buttons with 5-pixel gaps need 241 pixels, which fits in this 246-wide
            // box.
            boxRt.sizeDelta = new Vector2(246f, 38f);
            boxRt.anchoredPosition = new Vector2(-16f, 0f);

            // Create 6 interactive buttons for allowed woods
            panel._woodButtons.Clear();

            float btnSize = 36f;
            float btnSpacing = 5f;

            // Clearing the list first means it holds exactly the buttons of this modal. Each
            // button's colors, badge and tooltip text are left for UpdateSettingsModalUI.
            for (int i = 0; i < WoodPrefabs.Length; i++)
            {
                string prefab = WoodPrefabs[i];

                var btnGo = new GameObject("wood_" + prefab, typeof(RectTransform), typeof(Image), typeof(Button), typeof(UITooltip));
                btnGo.transform.SetParent(boxRt, false);
                var btnRt = (RectTransform)btnGo.transform;
                btnRt.anchorMin = new Vector2(0f, 0.5f);
                btnRt.anchorMax = new Vector2(0f, 0.5f);
                btnRt.pivot = new Vector2(0f, 0.5f);
                btnRt.sizeDelta = new Vector2(btnSize, btnSize);
                // Button i starts at i × 41, so the sixth starts at 205 and ends at 241.
                btnRt.anchoredPosition = new Vector2(i * (btnSize + btnSpacing), 0f);

                var bg = btnGo.GetComponent<Image>();
                var outline = btnGo.AddComponent<Outline>();
                outline.effectDistance = new Vector2(1.5f, -1.5f);

                var iconGo = new GameObject("icon", typeof(RectTransform), typeof(Image));
                iconGo.transform.SetParent(btnRt, false);
                var iconRt = (RectTransform)iconGo.transform;
                iconRt.anchorMin = new Vector2(0.5f, 0.5f);
                iconRt.anchorMax = new Vector2(0.5f, 0.5f);
                iconRt.pivot = new Vector2(0.5f, 0.5f);
                iconRt.sizeDelta = new Vector2(28f, 28f);
                iconRt.anchoredPosition = Vector2.zero;

                var icon = iconGo.GetComponent<Image>();
                icon.raycastTarget = false;

                var drop = ItemInfo.Get(prefab);
                if (drop == null && prefab == "Blackwood") drop = ItemInfo.Get("Ashwood");
                if (drop == null && prefab == "Ashwood") drop = ItemInfo.Get("Blackwood");
                if (drop != null && drop.m_itemData != null)
                {
                    icon.sprite = drop.m_itemData.GetIcon();
                }

                var badgeGo = new GameObject("badge", typeof(RectTransform));
                badgeGo.transform.SetParent(btnRt, false);
                var badgeRt = (RectTransform)badgeGo.transform;
                badgeRt.anchorMin = new Vector2(1f, 0f);
                badgeRt.anchorMax = new Vector2(1f, 0f);
                badgeRt.pivot = new Vector2(1f, 0f);
                badgeRt.sizeDelta = new Vector2(14f, 14f);
                badgeRt.anchoredPosition = new Vector2(0f, 0f);

                var badgeTxt = Text(badgeRt, "txt", font, 11f, Color.white, TextAlignmentOptions.Center);
                badgeTxt.fontStyle = FontStyles.Bold;
                badgeTxt.raycastTarget = false;
                Stretch(badgeTxt.rectTransform, Vector2.zero, Vector2.zero);

                var tooltip = btnGo.GetComponent<UITooltip>();

                var button = btnGo.GetComponent<Button>();
                // Each click toggles that one prefab in the kiln blacklist and repaints at once.
                var capturedPrefab = prefab;
                button.onClick.AddListener(() => {
                    ModConfig.ToggleKilnWood(capturedPrefab);
                    panel.UpdateSettingsModalUI();
                    panel._dirty = true;
                });

                panel._woodButtons.Add(new WoodButton
                {
                    Prefab = capturedPrefab,
                    Background = bg,
                    Outline = outline,
                    Icon = icon,
                    Badge = badgeTxt,
                    Tooltip = tooltip
                });
            }

            // Row 3: Ore Toggle
            CreateToggleRow(modalRt, font, -210f,
                out panel._oreTitle, out panel._oreDesc, out panel._oreBtnText, out panel._oreBtnImg, out panel._oreBtnOutline,
                () => {
                    ModConfig.AutoFeedOre.Value = !ModConfig.AutoFeedOre.Value;
                    panel.UpdateSettingsModalUI();
                    panel._dirty = true;
                });

            // Row 4: Coal Toggle
            CreateToggleRow(modalRt, font, -266f,
                out panel._coalTitle, out panel._coalDesc, out panel._coalBtnText, out panel._coalBtnImg, out panel._coalBtnOutline,
                () => {
                    ModConfig.AutoFeedCoal.Value = !ModConfig.AutoFeedCoal.Value;
                    panel.UpdateSettingsModalUI();
                    panel._dirty = true;
                });

            // Modal stats footer info
            panel._modalInfo = Text(modalRt, "info", font, 11f, new Color(0.8f, 0.75f, 0.6f), TextAlignmentOptions.Center);
            // Anchored to the bottom edge; the offsets from 8 to 28 give it a 20-pixel line.
            panel._modalInfo.rectTransform.anchorMin = new Vector2(0f, 0f);
            panel._modalInfo.rectTransform.anchorMax = new Vector2(1f, 0f);
            panel._modalInfo.rectTransform.pivot = new Vector2(0.5f, 0f);
            panel._modalInfo.rectTransform.offsetMin = new Vector2(10f, 8f);
            panel._modalInfo.rectTransform.offsetMax = new Vector2(-10f, 28f);

            modal.SetActive(false);
            panel._settingsModal = modal;
        }

        /// <summary>
        /// Builds one 52-pixel row that hangs yOffset below the top of its parent. It has a bold
        /// title and a small description on the left and a 105 × 28 toggle button on the right. The
        /// out parameters return the parts that UpdateSettingsModalUI repaints, and the first
        /// repaint replaces the initial green colors.
        /// </summary>
        private static void CreateToggleRow(RectTransform parent, TMP_FontAsset font, float yOffset, out TMP_Text title, out TMP_Text desc, out TMP_Text btnText, out Image btnImg, out Outline btnOutline, UnityEngine.Events.UnityAction onClick)
        {
            var row = new GameObject("row", typeof(RectTransform));
            row.transform.SetParent(parent, false);
            var rt = (RectTransform)row.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(0f, 52f);
            rt.anchoredPosition = new Vector2(0f, yOffset);

            title = Text(rt, "title", font, 13.5f, new Color(1f, 0.95f, 0.85f), TextAlignmentOptions.TopLeft);
            title.fontStyle = FontStyles.Bold;
            Place(title.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -3f), new Vector2(360f, 20f));
            title.rectTransform.pivot = new Vector2(0f, 1f);

            desc = Text(rt, "desc", font, 11f, new Color(0.7f, 0.68f, 0.6f), TextAlignmentOptions.TopLeft);
            Place(desc.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -24f), new Vector2(360f, 26f));
            desc.rectTransform.pivot = new Vector2(0f, 1f);

            var btnGo = new GameObject("toggle_btn", typeof(RectTransform), typeof(Image), typeof(Button));
            btnGo.transform.SetParent(rt, false);
            var btnRt = (RectTransform)btnGo.transform;
            Place(btnRt, new Vector2(1f, 0.5f), new Vector2(-16f, 0f), new Vector2(105f, 28f));
            btnRt.pivot = new Vector2(1f, 0.5f);
            btnRt.anchoredPosition = new Vector2(-16f, 0f);

            btnImg = btnGo.GetComponent<Image>();
            btnImg.color = new Color(0.12f, 0.32f, 0.15f, 0.95f);
            btnOutline = btnGo.AddComponent<Outline>();
            btnOutline.effectColor = new Color(0.35f, 0.9f, 0.45f, 0.85f);
            btnOutline.effectDistance = new Vector2(1.5f, -1.5f);

            var button = btnGo.GetComponent<Button>();
            button.onClick.AddListener(onClick);

            btnText = Text(btnRt, "text", font, 12f, Color.white, TextAlignmentOptions.Center);
            btnText.fontStyle = FontStyles.Bold;
            Stretch(btnText.rectTransform, Vector2.zero, Vector2.zero);
        }

        /// <summary>
        /// Instantiates the game's inventory cell under the grid content and strips it down to the
        /// icon, the amount and the no-teleport marker. The click handlers capture the Tile object,
        /// not an entry, so they keep working as Refresh assigns new entries.
        /// </summary>
        private Tile CreateTile()
        {
            var go = Object.Instantiate(_elementPrefab, _content);
            go.name = "ledger_item";

            var element = go.GetComponent<InventoryElement>();

            // Strip localisation and third-party skin/frame scripts that would re-tint the icon,
            // keeping the standard InventoryElement
            foreach (var comp in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (comp == null) continue;
                var name = comp.GetType().Name;
                var ns = comp.GetType().Namespace ?? "";
                // Matching uses only the type name and namespace text. Any script whose name
                // contains one of these words is removed, as is everything in a namespace that
                // starts with PassiveTree.
                if (name == "Localize" || name.Contains("Skin") || name.Contains("Frame") || name.Contains("Rarity") || name.Contains("Socket") || name.Contains("Trash") || name.Contains("BetterUI") || ns.StartsWith("PassiveTree"))
                {
                    Object.DestroyImmediate(comp);
                }
            }

            // Remove every child except the icon, amount and no-teleport marker
            var keepIcon = element != null && element.m_icon != null ? element.m_icon.transform : null;
            var keepAmount = element != null && element.m_amount != null ? element.m_amount.transform : null;
            var keepNoTeleport = element != null && element.m_noteleport != null ? element.m_noteleport.transform : null;
            // Walks the children from last to first, because DestroyImmediate removes a child from
            // the list at once, which would shift the indexes when walking forward.
            for (var i = go.transform.childCount - 1; i >= 0; i--)
            {
                var child = go.transform.GetChild(i);
                if (child != keepIcon && child != keepAmount && child != keepNoTeleport)
                {
                    Object.DestroyImmediate(child.gameObject);
                }
            }

            // Style gray background tile
            var bg = go.GetComponent<Image>();
            if (bg != null)
            {
                bg.color = new Color(0.12f, 0.12f, 0.12f, 0.95f);
            }
            if (element != null && element.m_button != null && element.m_button.image != null)
            {
                element.m_button.image.color = Color.white;
            }

            var outline = go.GetComponent<Outline>();
            if (outline != null)
            {
                // The cell's own outline is removed, so tiles show only the gray background set
                // above.
                Object.DestroyImmediate(outline);
            }

            var tile = new Tile { Go = go, Element = element };
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                // The cloned click event is replaced with one that calls OnTileClicked with right
                // set to false. A UIInputHandler, reused if present or added, sends right clicks
                // with right set to true.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() => OnTileClicked(tile, false));
                var input = go.GetComponent<UIInputHandler>() ?? go.AddComponent<UIInputHandler>();
                input.m_onRightClick = _ => OnTileClicked(tile, true);
            }

            return tile;
        }

        /// <summary>
        /// One pooled grid cell. Entry is the stock entry it currently shows, or null while the
        /// tile is hidden.
        /// </summary>
        private class Tile
        {
            internal GameObject Go;
            internal InventoryElement Element;
            internal StockEntry Entry;
        }

        // --- tiny UI helpers -----------------------------------------------------------------

        private static TMP_InputField SearchField(RectTransform parent, TMP_FontAsset font, out TextMeshProUGUI placeholder)
        {
            // Builds a single-line input limited to 40 characters, with a masked text area inset 8
            // × 3 pixels. The placeholder is returned so Refresh can translate it again.
            var go = new GameObject("search", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            go.GetComponent<Image>().color = new Color(0.04f, 0.04f, 0.05f, 0.92f);

            var outline = go.AddComponent<Outline>();
            outline.effectColor = new Color(0.60f, 0.45f, 0.20f, 0.75f);
            outline.effectDistance = new Vector2(1f, -1f);

            var viewport = (RectTransform)new GameObject("text_area", typeof(RectTransform), typeof(RectMask2D)).transform;
            viewport.SetParent(go.transform, false);
            Stretch(viewport, new Vector2(8f, 3f), new Vector2(-8f, -3f));

            placeholder = Text(viewport, "placeholder", font, 13f, new Color(0.65f, 0.60f, 0.50f), TextAlignmentOptions.Left);
            placeholder.text = Loc.T("SearchPlaceholder");
            placeholder.fontStyle = FontStyles.Italic;
            Stretch(placeholder.rectTransform, Vector2.zero, Vector2.zero);

            var text = Text(viewport, "text", font, 13f, Color.white, TextAlignmentOptions.Left);
            Stretch(text.rectTransform, Vector2.zero, Vector2.zero);

            var input = go.AddComponent<TMP_InputField>();
            input.textViewport = viewport;
            input.textComponent = text;
            input.placeholder = placeholder;
            input.fontAsset = font;
            input.pointSize = 13f;
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.characterLimit = 40;
            input.caretColor = new Color(1f, 0.85f, 0.4f);
            input.customCaretColor = true;
            input.selectionColor = new Color(1f, 0.80f, 0.40f, 0.35f);
            return input;
        }

        /// <summary>
        /// Creates a label that does not wrap, cuts overflow with an ellipsis and ignores raycasts,
        /// so labels never block clicks on the buttons under them.
        /// </summary>
        private static TextMeshProUGUI Text(Transform parent, string name, TMP_FontAsset font, float size, Color color, TextAlignmentOptions alignment)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = alignment;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.raycastTarget = false;
            return tmp;
        }

        /// <summary>
        /// Pins a rect to one anchor point and uses that point as its pivot, so anchoredPos is the
        /// offset from that point in the parent.
        /// </summary>
        private static void Place(RectTransform rt, Vector2 anchor, Vector2 anchoredPos, Vector2 size)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = anchoredPos;
            rt.sizeDelta = size;
        }

        /// <summary>
        /// Fills the parent, inset by offsetMin from the bottom-left and by offsetMax from the
        /// top-right; negative offsetMax values move the edge inward.
        /// </summary>
        private static void Stretch(RectTransform rt, Vector2 offsetMin, Vector2 offsetMax)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
        }
    }
}
