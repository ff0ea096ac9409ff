using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArcadeDrawers;

/// <summary>
/// The inventory-GUI ledger, built at run time with uGUI next to the game's
/// inventory. The frame sprite is borrowed from the game's own container panel
/// (InventoryGui.m_container), the grid cells use the game's own element prefab,
/// and the list is clipped by a RectMask2D viewport.
/// </summary>
public class LedgerPanel : MonoBehaviour
{
    // -------------------------------------------------------------- open/close

    internal static bool IsOpen => _instance != null && _instance._ledger != null && _instance.gameObject.activeSelf;
    internal static bool SearchFocused { get; private set; }

    private Vector3 Center => _ledger == null ? Vector3.zero : _ledger.transform.position;

    internal static void Open(Ledger ledger)
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui == null) return;

        if (_instance == null)
        {
            try { _instance = Create(gui); }
            catch (System.Exception ex)
            {
                ArcadeDrawersPlugin.Log.LogError($"Could not build the ledger panel: {ex}");
                return;
            }
        }

        // The ledger is set before activation because Update closes the panel at once if _ledger
        // is null.
        _instance._ledger = ledger;
        // The game's own container view is closed first so that this panel is the only storage UI
        // showing. Update closes the panel again whenever a container is open.
        gui.Show(null); // the vanilla container UI is exclusive - never both at once
        _instance.gameObject.SetActive(true);
        // Every open starts with the settings modal hidden, even if it was left open when the
        // panel last closed.
        if (_instance._settingsModal != null) _instance._settingsModal.SetActive(false);
        // Setting _dirty plus an immediate Refresh fills the grid on the opening frame instead of
        // up to RefreshInterval later.
        _instance._dirty = true;
        _instance.Refresh();
    }

    internal static void Close()
    {
        if (_instance == null) return;
        _instance._ledger = null;
        if (_instance._search != null) _instance._search.DeactivateInputField();
        if (_instance._settingsModal != null) _instance._settingsModal.SetActive(false);
        _instance.gameObject.SetActive(false);
    }

    // ----------------------------------------------------------- lifecycle

    private void Awake()
    {
        _panelRect = (RectTransform)transform;
        ModConfig.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        ModConfig.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        _dirty = true;
    }

    private void OnDisable()
    {
        SearchFocused = false;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        // Any one of these conditions closes the panel. These are a lost ledger or player, a
        // hidden inventory, an open game container, or the player walking more than CloseDistance
        // (5 units) from the ledger.
        if (_ledger == null || player == null || !InventoryGui.IsVisible() || InventoryGui.instance.IsContainerOpen() ||
            Vector3.Distance(player.transform.position, _ledger.transform.position) > CloseDistance)
        {
            Close();
            return;
        }

        // The mouse wheel scrolls this panel's list, but only while the cursor is over the panel.
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        // The 0.0001 threshold ignores axis noise. Each wheel unit moves the list by 22% of its
        // scroll range, and Clamp01 keeps the position within 0..1.
        if (Mathf.Abs(wheel) > 0.0001f && _scrollRect != null && _panelRect != null &&
            RectTransformUtility.RectangleContainsScreenPoint(_panelRect, Input.mousePosition))
        {
            _scrollRect.verticalNormalizedPosition =
                Mathf.Clamp01(_scrollRect.verticalNormalizedPosition + wheel * 0.22f);
        }

        // This is recomputed every frame so other code can tell when keystrokes belong to the
        // search box. OnDisable resets it, because Update stops running while the panel is hidden.
        SearchFocused = _search != null && _search.isFocused;

        // This is a periodic re-read of the drawers, so changes made by others appear within
        // RefreshInterval (0.5 s) even when nothing here marks the panel dirty.
        _refreshTimer -= Time.deltaTime;
        if (_dirty || _refreshTimer <= 0f) Refresh();
    }

    // ------------------------------------------------------------------ refresh

    private const float RefreshInterval = 0.5f;
    private const float CloseDistance = 5f;
    private static LedgerPanel _instance;

    private Ledger _ledger;
    private RectTransform _panelRect;
    private ScrollRect _scrollRect;
    private TMP_Text _title;
    private TMP_Text _status;
    private TMP_Text _hint;
    private TMP_Text _empty;
    private TMP_Text _storeAllBtnText;
    private UITooltip _storeAllTooltip;
    private TMP_Text _autoFeedBtnText;
    private Image _autoFeedBtnImg;
    private Outline _autoFeedBtnOutline;
    private TextMeshProUGUI _searchPlaceholder;
    private TMP_InputField _search;
    private RectTransform _content;
    private GameObject _elementPrefab;
    private readonly List<Tile> _tiles = new();
    private float _refreshTimer;
    private bool _dirty;

    // Settings Modal elements
    private GameObject _settingsModal;
    private TMP_Text _modalTitle;
    private TMP_Text _masterTitle, _masterDesc, _masterBtnText;
    private Image _masterBtnImg;
    private Outline _masterBtnOutline;
    private TMP_Text _woodTitle, _woodDesc, _woodBtnText;
    private Image _woodBtnImg;
    private Outline _woodBtnOutline;
    private TMP_Text _oreTitle, _oreDesc, _oreBtnText;
    private Image _oreBtnImg;
    private Outline _oreBtnOutline;
    private TMP_Text _coalTitle, _coalDesc, _coalBtnText;
    private Image _coalBtnImg;
    private Outline _coalBtnOutline;
    private TMP_Text _modalInfo;

    private class Tile
    {
        internal GameObject Go;
        internal InventoryElement Element;
        internal StockEntry Entry;
    }

    private void Refresh()
    {
        // The timer and dirty flag are reset before the early return, so a panel with no ledger
        // does not retry every frame.
        _dirty = false;
        _refreshTimer = RefreshInterval;
        if (_ledger == null) return;

        float range = ModConfig.LedgerRange.Value;
        List<StockEntry> stock = DrawerNetwork.Stock(Center, range,
            out int homes, out int dustbin);

        // The filter matches either the localized name, using the current culture and ignoring
        // case, or the prefab name, ordinal and ignoring case. For example, typing "wood" finds an
        // item whose prefab is "Wood" even when the localized name is in Bulgarian. An empty or
        // all-space filter shows everything.
        string filter = (_search.text ?? string.Empty).Trim();
        List<StockEntry> shown = filter.Length == 0 ? stock
            : stock.Where(e => e.LocalName.IndexOf(filter, System.StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                               e.Prefab.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        _title.text = $"❖ {Loc.T("LedgerName").ToUpper()} ❖";

        // Auto-Feed Smelters & Cooking Toggles Badges
        bool isBg = Loc.IsBulgarian;
        string autoFeedActive = "";
        if (!ModConfig.AutoFeedSmelters.Value)
        {
            autoFeedActive = $"   <color=#FF5555><b>[{Loc.T("AutoFeedOffBadge")}]</b></color>";
        }
        else
        {
            // Per-resource badges appear only while the master switch is on. When it is off, the
            // single red badge above covers all of them.
            List<string> disabledBadges = [];
            if (!ModConfig.AutoFeedWood.Value) disabledBadges.Add(isBg ? "Дърва: ИЗКЛ" : "Wood: OFF");
            if (!ModConfig.AutoFeedOre.Value) disabledBadges.Add(isBg ? "Руда: ИЗКЛ" : "Ore: OFF");
            if (!ModConfig.AutoFeedCoal.Value) disabledBadges.Add(isBg ? "Гориво: ИЗКЛ" : "Coal: OFF");
            if (disabledBadges.Count > 0)
            {
                autoFeedActive = $"   <color=#E2B052>[{string.Join(" • ", disabledBadges)}]</color>";
            }
        }

        // Premium Tycoon Status Dashboard
        _status.text = isBg 
            ? $"Чекмеджета: <b>{homes}</b>   •   Предмети: <b>{ItemInfo.ShortCount(stock.Sum(e => e.Count))}</b>   •   Свободни: <b>{dustbin}</b>{autoFeedActive}"
            : $"Drawers: <b>{homes}</b>   •   Items: <b>{ItemInfo.ShortCount(stock.Sum(e => e.Count))}</b>   •   Free slots: <b>{dustbin}</b>{autoFeedActive}";

        if (_hint != null)
        {
            _hint.text = Loc.T("LedgerHintFooter");
        }

        // Update Floor-Bottom Bar Elements
        if (_storeAllBtnText != null) _storeAllBtnText.text = Loc.T("StoreAllBtn");
        if (_autoFeedBtnText != null) _autoFeedBtnText.text = Loc.T("AutoFeedBtn");
        if (_storeAllTooltip != null)
        {
            _storeAllTooltip.m_topic = Loc.T("StoreAllTooltipTitle");
            _storeAllTooltip.m_text = Loc.T("StoreAllTooltipDesc");
        }
        if (_searchPlaceholder != null)
        {
            _searchPlaceholder.text = Loc.T("SearchPlaceholder");
        }
        if (_autoFeedBtnImg != null)
        {
            _autoFeedBtnImg.color = ModConfig.AutoFeedSmelters.Value 
                ? new Color(0.24f, 0.14f, 0.08f, 0.98f) // Orange/Bronze
                : new Color(0.20f, 0.10f, 0.10f, 0.98f); // Dimmed Red/Dark
        }
        if (_autoFeedBtnOutline != null)
        {
            _autoFeedBtnOutline.effectColor = ModConfig.AutoFeedSmelters.Value 
                ? new Color(0.95f, 0.65f, 0.20f, 0.85f) 
                : new Color(0.70f, 0.30f, 0.30f, 0.70f);
        }

        // Refresh Settings Modal Toggle UI visual colors if modal is active
        if (_settingsModal != null && _settingsModal.activeSelf)
        {
            UpdateSettingsModalUI();
        }

        // The messages have a fixed priority: no drawers in range, then drawers that are all
        // empty, then a filter with no matches. An empty string hides the message while tiles are
        // showing.
        _empty.text = homes == 0 ? Loc.T("NoDrawersInRange", range)
            : stock.Count == 0 ? Loc.T("DrawersEmpty")
            : shown.Count == 0 ? Loc.T("NothingMatches")
            : string.Empty;

        // Reuse existing cells, add as needed; the rest are hidden, not destroyed.
        while (_tiles.Count < shown.Count) _tiles.Add(CreateTile());

        for (int i = 0; i < _tiles.Count; i++)
        {
            Tile t = _tiles[i];
            if (i >= shown.Count)
            {
                // Clearing Entry makes clicks on a hidden or stale tile do nothing, because
                // OnTileClicked returns early when Entry is null.
                t.Entry = null;
                t.Go.SetActive(false);
                continue;
            }
            t.Go.SetActive(true);
            Show(t, shown[i]);
        }
    }

    /// <summary>Describes one entry the way the game's own inventory element does.</summary>
    private static void Show(Tile tile, StockEntry entry)
    {
        tile.Entry = entry;
        InventoryElement e = tile.Element;
        ItemDrop.ItemData.SharedData item = entry.Drop.m_itemData.m_shared;

        if (e.m_icon != null)
        {
            e.m_icon.enabled = true;
            e.m_icon.sprite = entry.Drop.m_itemData.GetIcon();
            e.m_icon.color = Color.white;
        }
        if (e.m_amount != null)
        {
            e.m_amount.enabled = true;
            e.m_amount.text = ItemInfo.ShortCount(entry.Count);
            e.m_amount.color = new Color(1f, 0.98f, 0.92f);
        }
        // The no-teleport marker shows only for non-teleportable items, and only while the world's
        // TeleportAll global key is not set. When no ZoneSystem exists, the key counts as unset.
        if (e.m_noteleport != null)
            e.m_noteleport.enabled = !item.m_teleportable && (ZoneSystem.instance == null ||
                                     !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll));
        if (e.m_button != null && e.m_button.image != null)
            e.m_button.image.color = Color.white;

        UnityEngine.UI.Image frame = tile.Go.GetComponent<UnityEngine.UI.Image>();
        // The frame colour is set again on every reuse, because the game's element code may have
        // recoloured it since the tile was created.
        if (frame != null) frame.color = new Color(0.12f, 0.12f, 0.12f, 0.95f);

        if (e.m_tooltip != null)
        {
            // The last argument is a plural suffix for the HintClick text. Bulgarian uses "а" for
            // one compartment and "и" otherwise. English uses "" for one and "s" otherwise.
            e.m_tooltip.Set(item.m_name, Loc.T("HintClick", entry.Count, entry.Compartments,
                Loc.IsBulgarian ? (entry.Compartments == 1 ? "а" : "и") : (entry.Compartments == 1 ? "" : "s")));
        }
    }

    // ----------------------------------------------------------------- actions

    private void OnTileClicked(Tile tile, bool right)
    {
        Player player = Player.m_localPlayer;
        if (tile.Entry == null || player == null || _ledger == null) return;

        ItemDrop drop = tile.Entry.Drop;
        Inventory inventory = player.GetInventory();
        // room is how many of this item the backpack can still take. Every request is capped by
        // it.
        int room = ItemInfo.Room(inventory, drop);
        // A right click asks for 1. A Shift+left click asks for everything. A plain left click
        // asks for one full stack. For example, with a max stack of 50 and room 30, a left click
        // asks for 30.
        int want = Mathf.Min(right ? 1 : (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
            ? int.MaxValue : drop.m_itemData.m_shared.m_maxStackSize), room);

        // want drops to 0 only when room is 0, so the "inventory full" message is accurate here.
        if (want <= 0)
        {
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
            return;
        }
        // The move sound plays only if at least one item actually came out. The grid is still
        // marked dirty either way so it shows the current drawer contents.
        if (DrawerNetwork.Withdraw(tile.Entry.Prefab, tile.Entry.Data, want, Center, ModConfig.LedgerRange.Value) > 0)
            PlayMoveEffect();
        _dirty = true;
    }

    /// <summary>
    /// Dump the whole backpack into the nearby chests - items that cannot be stored
    /// stay, and so does the hotbar row while the "skip hotbar" setting is on.
    /// </summary>
    private void StoreAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || _ledger == null) return;

        Inventory inventory = player.GetInventory();
        int moved = 0;
        // The item list is copied with ToList because RemoveItem changes the inventory while the
        // loop walks it.
        foreach (ItemDrop.ItemData item in inventory.GetAllItems().ToList())
        {
            if (!ItemInfo.CanStore(item)) continue;
            // Row y == 0 is the hotbar row, which stays put while StoreAllSkipsHotbar is on.
            if (ModConfig.StoreAllSkipsHotbar.Value && item.m_gridPos.y == 0) continue;

            // admit is false here, unlike StoreStack. A full backpack dump uses the stricter
            // deposit mode.
            int taken = DrawerNetwork.Deposit(item.m_dropPrefab.name, ItemInfo.DataKey(item),
                item.m_stack, Center, ModConfig.LedgerRange.Value, false, Delivery.Return);
            if (taken <= 0) continue;
            // Only the amount the drawers accepted is removed. A partly stored stack keeps its
            // remainder in the backpack.
            inventory.RemoveItem(item, taken);
            moved += taken;
        }

        if (moved > 0)
        {
            player.Message(MessageHud.MessageType.Center, Loc.T("StoredCount", moved));
            PlayMoveEffect();
        }
        else player.Message(MessageHud.MessageType.Center, Loc.T("NoDrawerHolds"));

        _dirty = true;
    }

    /// <summary>
    /// Push one item stack (right-clicked in the backpack) into the nearby chests.
    /// </summary>
    internal static void StoreStack(ItemDrop.ItemData item)
    {
        Player player = Player.m_localPlayer;
        // This is static because it is called from the backpack's right-click, not from this
        // panel. It does nothing unless the panel exists and has a ledger.
        if (_instance == null || _instance._ledger == null || player == null || item == null) return;

        if (!ItemInfo.CanStore(item))
        {
            // CanStore refused the item, so the message depends on whether it is equipped: an
            // equipped item needs unequipping first, otherwise it is not stackable.
            player.Message(MessageHud.MessageType.Center,
                item.m_equipped ? Loc.T("MsgUnequipFirst") : Loc.T("MsgOnlyStackable"));
            return;
        }

        // admit: true lets this single-stack deposit use the more permissive mode, unlike
        // StoreAll.
        int taken = DrawerNetwork.Deposit(item.m_dropPrefab.name, ItemInfo.DataKey(item),
            item.m_stack, _instance.Center, ModConfig.LedgerRange.Value,
            admit: true, delivery: Delivery.Return);

        if (taken <= 0) player.Message(MessageHud.MessageType.Center, Loc.T("MsgNoRoomDrawer"));
        else
        {
            player.GetInventory().RemoveItem(item, taken);
            _instance.PlayMoveEffect();
            _instance._dirty = true;
        }
    }

    private void PlayMoveEffect()
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui != null && gui.m_moveItemEffects != null)
            gui.m_moveItemEffects.Create(gui.transform.position, Quaternion.identity);
    }

    // --------------------------------------------------------------- settings modal

    private void ToggleSettingsModal()
    {
        if (_settingsModal != null)
        {
            // The modal toggles between shown and hidden. Its labels are refreshed only when it is
            // shown, because Refresh updates them only while it is active.
            bool show = !_settingsModal.activeSelf;
            _settingsModal.SetActive(show);
            if (show) UpdateSettingsModalUI();
        }
    }

    private void UpdateSettingsModalUI()
    {
        if (_modalTitle != null) _modalTitle.text = $"❖ {Loc.T("AutoFeedModalTitle").ToUpper()} ❖";
        
        // Setup Texts
        if (_masterTitle != null) _masterTitle.text = Loc.T("AutoFeedMasterTitle");
        if (_masterDesc != null) _masterDesc.text = Loc.T("AutoFeedMasterDesc");
        if (_woodTitle != null) _woodTitle.text = Loc.T("AutoFeedWoodTitle");
        if (_woodDesc != null) _woodDesc.text = Loc.T("AutoFeedWoodDesc");
        if (_oreTitle != null) _oreTitle.text = Loc.T("AutoFeedOreTitle");
        if (_oreDesc != null) _oreDesc.text = Loc.T("AutoFeedOreDesc");
        if (_coalTitle != null) _coalTitle.text = Loc.T("AutoFeedCoalTitle");
        if (_coalDesc != null) _coalDesc.text = Loc.T("AutoFeedCoalDesc");

        // Setup visual toggles colors & text badges
        SetToggleVisual(ModConfig.AutoFeedSmelters.Value, _masterBtnText, _masterBtnImg, _masterBtnOutline);
        SetToggleVisual(ModConfig.AutoFeedWood.Value, _woodBtnText, _woodBtnImg, _woodBtnOutline);
        SetToggleVisual(ModConfig.AutoFeedOre.Value, _oreBtnText, _oreBtnImg, _oreBtnOutline);
        SetToggleVisual(ModConfig.AutoFeedCoal.Value, _coalBtnText, _coalBtnImg, _coalBtnOutline);

        if (_modalInfo != null)
        {
            bool isBg = Loc.IsBulgarian;
            if (isBg)
            {
                _modalInfo.text = $"Радиус: <b>{ModConfig.AutoFeedRange.Value:0}м</b>   •   Резерв дърва: <b>{ModConfig.AutoFeedReserveWood.Value}</b>   •   Резерв руда: <b>{ModConfig.AutoFeedReserveOre.Value}</b>";
            }
            else
            {
                _modalInfo.text = $"Range: <b>{ModConfig.AutoFeedRange.Value:0}m</b>   •   Wood Reserve: <b>{ModConfig.AutoFeedReserveWood.Value}</b>   •   Ore Reserve: <b>{ModConfig.AutoFeedReserveOre.Value}</b>";
            }
        }
    }

    private static void SetToggleVisual(bool enabled, TMP_Text text, Image img, Outline outline)
    {
        if (text != null)
        {
            // The state is shown three ways at once: by label, by text colour and by button
            // colour. Green means enabled and red means disabled.
            text.text = enabled ? $"[ {Loc.T("StateEnabled")} ]" : $"[ {Loc.T("StateDisabled")} ]";
            text.color = enabled ? new Color(0.40f, 0.95f, 0.50f) : new Color(0.95f, 0.40f, 0.40f);
        }
        if (img != null)
        {
            img.color = enabled ? new Color(0.12f, 0.32f, 0.15f, 0.95f) : new Color(0.32f, 0.12f, 0.12f, 0.95f);
        }
        if (outline != null)
        {
            outline.effectColor = enabled ? new Color(0.35f, 0.90f, 0.45f, 0.85f) : new Color(0.90f, 0.35f, 0.35f, 0.85f);
        }
    }

    // ------------------------------------------------------------- construction

    private static LedgerPanel Create(InventoryGui gui)
    {
        // The panel shares the anchors of the game's inventory container.
        RectTransform src = gui.m_container;
        var go = new GameObject("ArcadeDrawers_LedgerPanel", typeof(RectTransform));
        // Built idle: the panel must never jump on screen while it is still being
        // filled and laid out - it appears fully formed the moment it is opened.
        go.SetActive(false);
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(src.parent, false);
        rt.anchorMin = src.anchorMin;
        rt.anchorMax = src.anchorMax;
        // The pivot is the top-left corner, so anchoredPosition below is the panel's top-left
        // point.
        rt.pivot = new Vector2(0f, 1f); // stack downward below the container

        // Left edge follows the container's left edge, but never less than 16px
        float containerLeft = 16f;
        if (src != null)
        {
            float vLeft = src.anchoredPosition.x;
            // A pivot at or below 0.05 counts as already at the left edge. Otherwise the left edge
            // is x minus width times pivot. For example, x 100, width 400 and pivot 0.5 give -100,
            // which the minimum then raises to 16.
            if (src.pivot.x > 0.05f) // left/center pivot
            {
                vLeft -= src.sizeDelta.x * src.pivot.x;
            }
            containerLeft = Mathf.Max(containerLeft, vLeft);
        }

        // Align the panel's top with the container's top edge
        float anchorY = src != null ? src.anchoredPosition.y : 0f;
        if (src != null && src.pivot.y < 0.95f)
        {
            // This turns the container's pivot point into its top edge. For example, y -50, height
            // 600 and pivot 0.5 give a top of 250. A pivot of 0.95 or more is treated as already
            // at the top.
            anchorY += src.sizeDelta.y * (1f - src.pivot.y);
        }
        rt.anchoredPosition = new Vector2(containerLeft, anchorY);
        rt.localScale = src != null ? src.localScale : Vector3.one;
        // 576 matches 8 columns of the fallback 64px cell plus 4px spacing, the grid padding and
        // the scrollbar gutter taken off the scroll area.
        float width = 576f;  // room for 8 item slots per row
        // Height chosen to fit comfortably above the inventory hotbar
        float height = 380f; 
        rt.sizeDelta = new Vector2(width, height);

        var frame = go.AddComponent<Image>();
        Image srcFrame = src != null ? src.GetComponent<Image>() : null;
        if (srcFrame != null && srcFrame.sprite != null)
        {
            frame.sprite = srcFrame.sprite;
            frame.type = srcFrame.type;
            frame.color = new Color(0.12f, 0.12f, 0.12f, 0.98f);
        }
        else frame.color = new Color(0.08f, 0.07f, 0.06f, 0.98f);

        // Premium Gold Shadow Border around panel
        var frameOutline = go.AddComponent<Outline>();
        frameOutline.effectColor = new Color(0.70f, 0.55f, 0.25f, 0.80f);
        frameOutline.effectDistance = new Vector2(1.5f, -1.5f);

        var panel = go.AddComponent<LedgerPanel>();

        // The font comes from the game's container title so the text matches the game, with
        // Fonts.Numbers as the fallback.
        TMP_FontAsset font = gui.m_containerName != null ? gui.m_containerName.font : Fonts.Numbers;

        // ------------------------------------------------- header bar (drag strip)

        var header = new GameObject("header_bar", typeof(RectTransform), typeof(Image));
        header.transform.SetParent(rt, false);
        RectTransform headerRt = (RectTransform)header.transform;
        headerRt.anchorMin = new Vector2(0f, 1f);
        headerRt.anchorMax = new Vector2(1f, 1f);
        headerRt.pivot = new Vector2(0.5f, 1f);
        headerRt.anchoredPosition = Vector2.zero;
        headerRt.sizeDelta = new Vector2(0f, 36f);
        Image headerImg = header.GetComponent<Image>();
        headerImg.color = new Color(0.14f, 0.11f, 0.08f, 0.95f);

        // Gold shadow bottom border for header
        var headerOutline = header.AddComponent<Outline>();
        headerOutline.effectColor = new Color(0.55f, 0.42f, 0.20f, 0.50f);
        headerOutline.effectDistance = new Vector2(0f, -1f);

        // The header is the drag handle, and it moves the whole panel.
        var dragger = header.AddComponent<PanelDragger>();
        dragger.Init(rt);

        panel._title = Text(headerRt, "title", font, 18f, new Color(0.96f, 0.82f, 0.40f), TextAlignmentOptions.Center);
        panel._title.fontStyle = FontStyles.Bold;
        Place(panel._title.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(460f, 30f));
        panel._title.rectTransform.pivot = new Vector2(0.5f, 0.5f);

        // Close button (X) inside top right corner of the header bar
        var closeBtn = new GameObject("close_btn", typeof(RectTransform), typeof(Image), typeof(Button));
        closeBtn.transform.SetParent(headerRt, false);
        RectTransform closeRt = (RectTransform)closeBtn.transform;
        Place(closeRt, new Vector2(1f, 0.5f), new Vector2(-8f, 0f), new Vector2(24f, 24f));
        closeRt.pivot = new Vector2(1f, 0.5f);
        closeBtn.GetComponent<Image>().color = new Color(0.24f, 0.10f, 0.08f, 0.90f);
        Button closeButtonComp = closeBtn.GetComponent<Button>();
        closeButtonComp.onClick.AddListener(Close);

        TextMeshProUGUI closeText = Text(closeRt, "x", font, 14f, new Color(0.95f, 0.85f, 0.70f), TextAlignmentOptions.Center);
        closeText.text = "X";
        Stretch(closeText.rectTransform, Vector2.zero, Vector2.zero);

        // ------------------------------------------------- controls bar

        var controlsBar = new GameObject("controls_bar", typeof(RectTransform));
        controlsBar.transform.SetParent(rt, false);
        RectTransform controlsRt = (RectTransform)controlsBar.transform;
        controlsRt.anchorMin = new Vector2(0f, 1f);
        controlsRt.anchorMax = new Vector2(1f, 1f);
        controlsRt.pivot = new Vector2(0.5f, 1f);
        controlsRt.anchoredPosition = new Vector2(0f, -38f);
        controlsRt.sizeDelta = new Vector2(0f, 32f);

        panel._search = SearchField(controlsRt, font, out panel._searchPlaceholder);
        RectTransform searchRt = (RectTransform)panel._search.transform;
        searchRt.anchorMin = new Vector2(0f, 0.5f);
        searchRt.anchorMax = new Vector2(0f, 0.5f);
        searchRt.pivot = new Vector2(0f, 0.5f);
        searchRt.sizeDelta = new Vector2(185f, 28f);
        searchRt.anchoredPosition = new Vector2(12f, 0f);
        // Each keystroke only marks the panel dirty. The filtering itself happens on the next
        // Update.
        panel._search.onValueChanged.AddListener(f => panel._dirty = true);

        // Middle Button: Auto-Feed Settings Modal Trigger
        float triggerBtnWidth = 114f;
        if (gui.m_stackAllButton != null)
        {
            var btnObj = Object.Instantiate(gui.m_stackAllButton.gameObject, controlsRt);
            btnObj.name = "autofeed_btn";
            
            // Remove the game's localization from the cloned button
            foreach (var logic in btnObj.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name == "Localize").ToList())
                Object.DestroyImmediate(logic);
            
            Image btnImg = btnObj.GetComponent<Image>();
            if (btnImg != null) btnImg.color = new Color(0.24f, 0.14f, 0.08f, 0.98f);

            panel._autoFeedBtnImg = btnImg;
            panel._autoFeedBtnOutline = btnObj.AddComponent<Outline>();
            panel._autoFeedBtnOutline.effectColor = new Color(0.95f, 0.65f, 0.20f, 0.85f);
            panel._autoFeedBtnOutline.effectDistance = new Vector2(1.5f, -1.5f);

            Button btn = btnObj.GetComponent<Button>();
            // A fresh event replaces the one cloned from the game's button, so a click no longer
            // also runs the game's stack-all.
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(panel.ToggleSettingsModal);
            btn.interactable = true;

            panel._autoFeedBtnText = btnObj.GetComponentInChildren<TMP_Text>(true);
            if (panel._autoFeedBtnText != null)
            {
                panel._autoFeedBtnText.text = Loc.T("AutoFeedBtn");
                panel._autoFeedBtnText.color = new Color(1.00f, 0.88f, 0.50f);
                panel._autoFeedBtnText.fontStyle = FontStyles.Bold;
                panel._autoFeedBtnText.fontSize = 12.5f;
            }

            RectTransform btnRt = (RectTransform)btnObj.transform;
            btnRt.anchorMin = new Vector2(1f, 0.5f);
            btnRt.anchorMax = new Vector2(1f, 0.5f);
            btnRt.pivot = new Vector2(1f, 0.5f);
            btnRt.sizeDelta = new Vector2(triggerBtnWidth, 28f);
            // -136 is the store-all button's 12px inset plus its 114px width plus a 10px gap.
            btnRt.anchoredPosition = new Vector2(-136f, 0f);
        }

        // Right Button: Store Everything
        if (gui.m_stackAllButton != null)
        {
            var btnObj = Object.Instantiate(gui.m_stackAllButton.gameObject, controlsRt);
            btnObj.name = "store_all";
            foreach (var logic in btnObj.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name == "Localize").ToList())
                Object.DestroyImmediate(logic);
            Image btnImg = btnObj.GetComponent<Image>();
            if (btnImg != null) btnImg.color = new Color(0.30f, 0.18f, 0.08f, 0.98f);

            var btnOutline = btnObj.AddComponent<Outline>();
            btnOutline.effectColor = new Color(0.95f, 0.75f, 0.30f, 0.90f);
            btnOutline.effectDistance = new Vector2(1.5f, -1.5f);

            Button btn = btnObj.GetComponent<Button>();
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(panel.StoreAll);
            btn.interactable = true;

            panel._storeAllBtnText = btnObj.GetComponentInChildren<TMP_Text>(true);
            if (panel._storeAllBtnText != null)
            {
                panel._storeAllBtnText.text = Loc.T("StoreAllBtn");
                panel._storeAllBtnText.color = new Color(1.00f, 0.95f, 0.70f);
                panel._storeAllBtnText.fontStyle = FontStyles.Bold;
                panel._storeAllBtnText.fontSize = 12.5f;
            }

            panel._storeAllTooltip = btnObj.GetComponent<UITooltip>();
            if (panel._storeAllTooltip != null)
            {
                panel._storeAllTooltip.m_topic = Loc.T("StoreAllTooltipTitle");
                panel._storeAllTooltip.m_text = Loc.T("StoreAllTooltipDesc");
            }

            RectTransform btnRt = (RectTransform)btnObj.transform;
            btnRt.anchorMin = new Vector2(1f, 0.5f);
            btnRt.anchorMax = new Vector2(1f, 0.5f);
            btnRt.pivot = new Vector2(1f, 0.5f);
            btnRt.sizeDelta = new Vector2(triggerBtnWidth, 28f);
            btnRt.anchoredPosition = new Vector2(-12f, 0f);
        }

        panel._status = Text(rt, "status", font, 12.5f, new Color(0.85f, 0.82f, 0.75f), TextAlignmentOptions.MidlineLeft);
        Place(panel._status.rectTransform, new Vector2(0f, 1f), new Vector2(12f, -73f), new Vector2(width - 24f, 20f));
        panel._status.rectTransform.pivot = new Vector2(0f, 1f);

        // -------------------------------------------------- footer bar

        var footerBar = new GameObject("footer_bar", typeof(RectTransform), typeof(Image));
        footerBar.transform.SetParent(rt, false);
        RectTransform footerRt = (RectTransform)footerBar.transform;
        footerRt.anchorMin = new Vector2(0f, 0f);
        footerRt.anchorMax = new Vector2(1f, 0f);
        footerRt.pivot = new Vector2(0.5f, 0f);
        footerRt.anchoredPosition = Vector2.zero;
        footerRt.sizeDelta = new Vector2(0f, 28f);
        Image footerImg = footerBar.GetComponent<Image>();
        footerImg.color = new Color(0.10f, 0.08f, 0.07f, 0.95f);

        // Gold shadow top border for footer
        var footerOutline = footerBar.AddComponent<Outline>();
        footerOutline.effectColor = new Color(0.50f, 0.38f, 0.18f, 0.40f);
        footerOutline.effectDistance = new Vector2(0f, 1f);

        panel._hint = Text(rt, "hint", font, 12f, new Color(0.80f, 0.75f, 0.65f), TextAlignmentOptions.MidlineLeft);
        panel._hint.text = Loc.T("LedgerHintFooter");
        Place(panel._hint.rectTransform, new Vector2(0f, 0f), new Vector2(12f, 4f), new Vector2(width - 24f, 20f));
        panel._hint.rectTransform.pivot = new Vector2(0f, 0f);

        // ---------------------------------------------------- the grid

        InventoryGrid grid = gui.m_playerGrid;
        panel._elementPrefab = grid.m_elementPrefab;
        Vector2 cell = ((RectTransform)panel._elementPrefab.transform).sizeDelta;
        // If the prefab reports an implausible cell size (under 10px), a 64×64 fallback cell is
        // used instead.
        if (cell.x < 10f) cell = new Vector2(64f, 64f);

        float spacing = 4f;

        // Area available for the grid: below controls bar and above footer bar
        // View area starts at 30px (above footer bar at 28px)
        // View area top is 96px from panel top (36px header + 32px controls + 28px gap/margins)
        var scroll = new GameObject("scroll", typeof(RectTransform), typeof(ScrollRect));
        RectTransform scrollRt = (RectTransform)scroll.transform;
        scrollRt.SetParent(rt, false);
        scrollRt.anchorMin = Vector2.zero;
        scrollRt.anchorMax = Vector2.one;
        scrollRt.offsetMin = new Vector2(10f, 30f);  // 10px left margin, 30px bottom margin
        // These offsets must match the _empty text's Stretch offsets further down, so the message
        // sits exactly over the list area.
        scrollRt.offsetMax = new Vector2(-10f, -96f); // 10px right margin, 96px top margin

        var viewport = new GameObject("viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
        RectTransform viewRt = (RectTransform)viewport.transform;
        viewRt.SetParent(scrollRt, false);
        // A nearly transparent image keeps raycast coverage between the cells.
        viewRt.anchorMin = Vector2.zero;
        viewRt.anchorMax = Vector2.one;
        viewRt.offsetMin = Vector2.zero;
        viewRt.offsetMax = new Vector2(-16f, 0f); // offset right by 16px to accommodate scrollbar
        Image viewImg = viewport.GetComponent<Image>();
        // Near-zero alpha keeps the image invisible while it still catches raycasts, so scrolling
        // works over the gaps between cells.
        viewImg.color = new Color(0, 0, 0, 0.005f);
        viewImg.raycastTarget = true;

        var content = new GameObject("content", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        RectTransform contentRt = (RectTransform)content.transform;
        contentRt.SetParent(viewRt, false);
        contentRt.anchorMin = new Vector2(0f, 1f);
        contentRt.anchorMax = new Vector2(1f, 1f);
        contentRt.pivot = new Vector2(0.5f, 1f);
        contentRt.anchoredPosition = Vector2.zero;
        contentRt.sizeDelta = Vector2.zero;

        var layout = content.GetComponent<GridLayoutGroup>();
        layout.cellSize = cell;
        layout.spacing = new Vector2(spacing, spacing);
        layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        // A fixed 8 columns keeps the layout stable whatever the panel's scaled size.
        layout.constraintCount = 8; // Always exactly 8 item cells per row
        layout.childAlignment = TextAnchor.UpperCenter;
        layout.padding = new RectOffset(2, 2, 4, 4);
        // The content grows to its preferred height, so the ScrollRect's range follows the number
        // of visible tiles.
        content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        var loop = scroll.GetComponent<ScrollRect>();
        loop.viewport = viewRt;
        loop.content = contentRt;
        loop.horizontal = false;
        loop.vertical = true;
        loop.movementType = ScrollRect.MovementType.Clamped;
        // The game's own scrolling gets a higher sensitivity and no inertia, so each wheel notch
        // moves a fixed distance.
        loop.scrollSensitivity = 45f;
        loop.inertia = false;
        panel._scrollRect = loop;

        // Premium thin vertical scrollbar on the right side
        var scrollbarObj = new GameObject("scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
        RectTransform scrollbarRt = (RectTransform)scrollbarObj.transform;
        scrollbarRt.SetParent(scrollRt, false);
        scrollbarRt.anchorMin = new Vector2(1f, 0f);
        scrollbarRt.anchorMax = new Vector2(1f, 1f);
        scrollbarRt.pivot = new Vector2(1f, 1f);
        scrollbarRt.sizeDelta = new Vector2(12f, 0f);
        scrollbarRt.anchoredPosition = Vector2.zero;

        Image scrollbarImg = scrollbarObj.GetComponent<Image>();
        scrollbarImg.color = new Color(0.04f, 0.04f, 0.04f, 0.70f);

        // Slide Area
        var slidingArea = new GameObject("sliding_area", typeof(RectTransform));
        RectTransform slidingRt = (RectTransform)slidingArea.transform;
        slidingRt.SetParent(scrollbarRt, false);
        slidingRt.anchorMin = Vector2.zero;
        slidingRt.anchorMax = Vector2.one;
        slidingRt.offsetMin = new Vector2(1f, 1f);  // padding to avoid clipping edges
        slidingRt.offsetMax = new Vector2(-1f, -1f);

        // Handle
        var handleObj = new GameObject("handle", typeof(RectTransform), typeof(Image));
        RectTransform handleRt = (RectTransform)handleObj.transform;
        handleRt.SetParent(slidingRt, false);
        handleRt.sizeDelta = new Vector2(0f, 30f);
        Image handleImg = handleObj.GetComponent<Image>();
        handleImg.color = new Color(0.85f, 0.68f, 0.28f, 0.95f); // Glowing gold

        // Copy sprites from game's own scrollbar if available
        Scrollbar sourceScrollbar = gui.GetComponentInChildren<Scrollbar>(true);
        if (sourceScrollbar != null)
        {
            if (sourceScrollbar.image != null && sourceScrollbar.image.sprite != null)
            {
                scrollbarImg.sprite = sourceScrollbar.image.sprite;
                scrollbarImg.type = sourceScrollbar.image.type;
            }
            if (sourceScrollbar.handleRect != null)
            {
                Image sourceHandleImg = sourceScrollbar.handleRect.GetComponent<Image>();
                if (sourceHandleImg != null && sourceHandleImg.sprite != null)
                {
                    handleImg.sprite = sourceHandleImg.sprite;
                    handleImg.type = sourceHandleImg.type;
                }
            }
        }

        Scrollbar scrollbar = scrollbarObj.GetComponent<Scrollbar>();
        scrollbar.handleRect = handleRt;
        scrollbar.targetGraphic = handleImg;
        scrollbar.direction = Scrollbar.Direction.BottomToTop;

        ColorBlock colors = scrollbar.colors;
        colors.normalColor = handleImg.color;
        colors.highlightedColor = new Color(1f, 0.88f, 0.45f, 1f);
        colors.pressedColor = new Color(0.70f, 0.50f, 0.20f, 1f);
        scrollbar.colors = colors;

        loop.verticalScrollbar = scrollbar;
        // Permanent visibility keeps the scrollbar showing even when everything fits, so the 16px
        // gutter is never empty.
        loop.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;

        panel._content = contentRt;

        panel._empty = Text(rt, "empty", font, 16f, new Color(0.75f, 0.70f, 0.60f), TextAlignmentOptions.Center);
        Stretch(panel._empty.rectTransform, new Vector2(10f, 30f), new Vector2(-10f, -96f));
        // With raycasts off, the message text never blocks clicks on tiles beneath it.
        panel._empty.raycastTarget = false;

        // -------------------------------------------------- build settings modal

        BuildAutoFeedModal(panel, rt, font);

        return panel;
    }

    private static void BuildAutoFeedModal(LedgerPanel panel, RectTransform parent, TMP_FontAsset font)
    {
        var modalObj = new GameObject("autofeed_modal", typeof(RectTransform), typeof(Image));
        modalObj.transform.SetParent(parent, false);
        RectTransform modalRt = (RectTransform)modalObj.transform;
        modalRt.anchorMin = new Vector2(0.5f, 0.5f);
        modalRt.anchorMax = new Vector2(0.5f, 0.5f);
        modalRt.pivot = new Vector2(0.5f, 0.5f);
        modalRt.sizeDelta = new Vector2(510f, 340f);
        modalRt.anchoredPosition = new Vector2(0f, 0f);

        Image modalImg = modalObj.GetComponent<Image>();
        modalImg.color = new Color(0.07f, 0.06f, 0.06f, 0.98f);

        var modalOutline = modalObj.AddComponent<Outline>();
        modalOutline.effectColor = new Color(0.95f, 0.75f, 0.30f, 0.95f);
        modalOutline.effectDistance = new Vector2(2f, -2f);

        // Header Bar
        var header = new GameObject("mod_header", typeof(RectTransform), typeof(Image));
        header.transform.SetParent(modalRt, false);
        RectTransform headerRt = (RectTransform)header.transform;
        headerRt.anchorMin = new Vector2(0f, 1f);
        headerRt.anchorMax = new Vector2(1f, 1f);
        headerRt.pivot = new Vector2(0.5f, 1f);
        headerRt.anchoredPosition = Vector2.zero;
        headerRt.sizeDelta = new Vector2(0f, 36f);
        header.GetComponent<Image>().color = new Color(0.18f, 0.12f, 0.08f, 0.98f);

        panel._modalTitle = Text(headerRt, "title", font, 15f, new Color(1.00f, 0.88f, 0.45f), TextAlignmentOptions.MidlineLeft);
        panel._modalTitle.fontStyle = FontStyles.Bold;
        Place(panel._modalTitle.rectTransform, new Vector2(0f, 0.5f), new Vector2(16f, 0f), new Vector2(380f, 30f));
        panel._modalTitle.rectTransform.pivot = new Vector2(0f, 0.5f);

        // Close button
        var closeBtn = new GameObject("close_btn", typeof(RectTransform), typeof(Image), typeof(Button));
        closeBtn.transform.SetParent(headerRt, false);
        RectTransform closeRt = (RectTransform)closeBtn.transform;
        Place(closeRt, new Vector2(1f, 0.5f), new Vector2(-10f, 0f), new Vector2(24f, 24f));
        closeRt.pivot = new Vector2(1f, 0.5f);
        closeBtn.GetComponent<Image>().color = new Color(0.28f, 0.10f, 0.10f, 0.90f);
        closeBtn.GetComponent<Button>().onClick.AddListener(panel.ToggleSettingsModal);

        TextMeshProUGUI closeText = Text(closeRt, "x", font, 14f, Color.white, TextAlignmentOptions.Center);
        closeText.text = "X";
        Stretch(closeText.rectTransform, Vector2.zero, Vector2.zero);

        // Toggle 1: Master
        CreateToggleRow(modalRt, font, -42f, out panel._masterTitle, out panel._masterDesc, out panel._masterBtnText, out panel._masterBtnImg, out panel._masterBtnOutline, () => {
            ModConfig.AutoFeedSmelters.Value = !ModConfig.AutoFeedSmelters.Value;
            panel.UpdateSettingsModalUI();
            panel._dirty = true;
        });

        // Toggle 2: Wood
        CreateToggleRow(modalRt, font, -102f, out panel._woodTitle, out panel._woodDesc, out panel._woodBtnText, out panel._woodBtnImg, out panel._woodBtnOutline, () => {
            ModConfig.AutoFeedWood.Value = !ModConfig.AutoFeedWood.Value;
            panel.UpdateSettingsModalUI();
            panel._dirty = true;
        });

        // Toggle 3: Ore
        CreateToggleRow(modalRt, font, -162f, out panel._oreTitle, out panel._oreDesc, out panel._oreBtnText, out panel._oreBtnImg, out panel._oreBtnOutline, () => {
            ModConfig.AutoFeedOre.Value = !ModConfig.AutoFeedOre.Value;
            panel.UpdateSettingsModalUI();
            panel._dirty = true;
        });

        // Toggle 4: Cooking (Charcoal)
        CreateToggleRow(modalRt, font, -222f, out panel._coalTitle, out panel._coalDesc, out panel._coalBtnText, out panel._coalBtnImg, out panel._coalBtnOutline, () => {
            ModConfig.AutoFeedCoal.Value = !ModConfig.AutoFeedCoal.Value;
            panel.UpdateSettingsModalUI();
            panel._dirty = true;
        });

        // Bottom Modal Stats Info
        panel._modalInfo = Text(modalRt, "info", font, 12f, new Color(0.80f, 0.75f, 0.60f), TextAlignmentOptions.Center);
        Place(panel._modalInfo.rectTransform, new Vector2(0f, 0f), new Vector2(0f, 8f), new Vector2(510f, 22f));
        panel._modalInfo.rectTransform.pivot = new Vector2(0.5f, 0f);
        panel._modalInfo.rectTransform.anchoredPosition = new Vector2(0f, 8f);

        // The modal is built inactive and stays hidden until the auto-feed button is pressed.
        modalObj.SetActive(false);
        panel._settingsModal = modalObj;
    }

    private static void CreateToggleRow(
        RectTransform parent, TMP_FontAsset font, float yOffset,
        out TMP_Text title, out TMP_Text desc, out TMP_Text btnText, out Image btnImg, out Outline btnOutline,
        UnityEngine.Events.UnityAction onClick)
    {
        var row = new GameObject("row", typeof(RectTransform));
        row.transform.SetParent(parent, false);
        RectTransform rowRt = (RectTransform)row.transform;
        rowRt.anchorMin = new Vector2(0f, 1f);
        rowRt.anchorMax = new Vector2(1f, 1f);
        rowRt.pivot = new Vector2(0f, 1f);
        rowRt.sizeDelta = new Vector2(0f, 52f);
        rowRt.anchoredPosition = new Vector2(0f, yOffset);

        title = Text(rowRt, "title", font, 13.5f, new Color(1f, 0.95f, 0.85f), TextAlignmentOptions.TopLeft);
        title.fontStyle = FontStyles.Bold;
        Place(title.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -3f), new Vector2(360f, 20f));
        title.rectTransform.pivot = new Vector2(0f, 1f);

        desc = Text(rowRt, "desc", font, 11f, new Color(0.70f, 0.68f, 0.60f), TextAlignmentOptions.TopLeft);
        Place(desc.rectTransform, new Vector2(0f, 1f), new Vector2(16f, -24f), new Vector2(360f, 26f));
        desc.rectTransform.pivot = new Vector2(0f, 1f);

        // Toggle Button
        var btnObj = new GameObject("toggle_btn", typeof(RectTransform), typeof(Image), typeof(Button));
        btnObj.transform.SetParent(rowRt, false);
        RectTransform btnRt = (RectTransform)btnObj.transform;
        // Place sets the pivot to the anchor (1, 0.5), so the pivot and position lines after it
        // only repeat those values.
        Place(btnRt, new Vector2(1f, 0.5f), new Vector2(-16f, 0f), new Vector2(105f, 28f));
        btnRt.pivot = new Vector2(1f, 0.5f);
        btnRt.anchoredPosition = new Vector2(-16f, 0f);

        btnImg = btnObj.GetComponent<Image>();
        // These starting colours are the enabled look. UpdateSettingsModalUI sets the real state
        // whenever the modal is shown.
        btnImg.color = new Color(0.12f, 0.32f, 0.15f, 0.95f);

        btnOutline = btnObj.AddComponent<Outline>();
        btnOutline.effectColor = new Color(0.35f, 0.90f, 0.45f, 0.85f);
        btnOutline.effectDistance = new Vector2(1.5f, -1.5f);

        Button btn = btnObj.GetComponent<Button>();
        btn.onClick.AddListener(onClick);

        btnText = Text(btnRt, "text", font, 12f, Color.white, TextAlignmentOptions.Center);
        btnText.fontStyle = FontStyles.Bold;
        Stretch(btnText.rectTransform, Vector2.zero, Vector2.zero);
    }

    private Tile CreateTile()
    {
        GameObject go = Object.Instantiate(_elementPrefab, _content);
        go.name = "ledger_item";
        InventoryElement element = go.GetComponent<InventoryElement>();

        // The element prefab brings along behaviours that belong to a player's own
        // inventory (localization, skins, frames, sockets and the like), and the
        // panel supplies its own hover text, so those behaviours go.
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true).ToList())
        {
            // An entry is skipped when an earlier DestroyImmediate in this same loop has already
            // destroyed it.
            if (c == null) continue;
            string name = c.GetType().Name;
            string ns = c.GetType().Namespace ?? "";
            // Components are matched by type-name text, so behaviours added to the prefab by other
            // mods are removed without referencing their types.
            if (name == "Localize" || name.Contains("Skin") || name.Contains("Frame") || name.Contains("Rarity") ||
                name.Contains("Socket") || name.Contains("Trash") || name.Contains("BetterUI") ||
                ns.StartsWith("PassiveTree"))
                Object.DestroyImmediate(c);
        }

        Transform icon = element != null && element.m_icon != null ? element.m_icon.transform : null;
        Transform amount = element != null && element.m_amount != null ? element.m_amount.transform : null;
        Transform noTp = element != null && element.m_noteleport != null ? element.m_noteleport.transform : null;
        // The loop runs backwards because DestroyImmediate removes a child at once, which would
        // shift the indices of a forward loop.
        for (int i = go.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = go.transform.GetChild(i);
            // Only the icon, the amount and the no-teleport marker survive, since those are all
            // that Show fills in.
            if (child != icon && child != amount && child != noTp)
                Object.DestroyImmediate(child.gameObject);
        }

        Image frame = go.GetComponent<Image>();
        if (frame != null) frame.color = new Color(0.12f, 0.12f, 0.12f, 0.95f);
        if (element != null && element.m_button != null && element.m_button.image != null)
            element.m_button.image.color = Color.white;

        Outline frameOutline = go.GetComponent<Outline>();
        if (frameOutline != null) Object.DestroyImmediate(frameOutline);

        var tile = new Tile { Go = go, Element = element };

        Button btn = go.GetComponent<Button>();
        if (btn != null)
        {
            // A fresh event drops any listener the prefab carried. A left click then only
            // withdraws through OnTileClicked.
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(() => OnTileClicked(tile, false));

            // The existing UIInputHandler is reused if there is one, so right click withdraws
            // exactly one item.
            UIInputHandler handler = go.GetComponent<UIInputHandler>() ?? go.AddComponent<UIInputHandler>();
            handler.m_onRightClick = (UIInputHandler a) => OnTileClicked(tile, true);
        }

        return tile;
    }

    /// <summary>
    /// A plain single-line TMP search field with a placeholder, clipped to its box.
    /// </summary>
    private static TMP_InputField SearchField(RectTransform parent, TMP_FontAsset font, out TextMeshProUGUI placeholder)
    {
        var go = new GameObject("search", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.GetComponent<Image>().color = new Color(0.04f, 0.04f, 0.05f, 0.92f);

        var outline = go.AddComponent<Outline>();
        outline.effectColor = new Color(0.60f, 0.45f, 0.20f, 0.75f);
        outline.effectDistance = new Vector2(1f, -1f);

        // The box is only 28px tall, so the text area and the text itself are
        // sized to the box, vertically centred and clipped to the area.
        var area = new GameObject("text_area", typeof(RectTransform), typeof(RectMask2D)).transform;
        area.SetParent(go.transform, false);
        // The 3px vertical inset leaves a 22px text area inside the 28px box.
        Stretch((RectTransform)area, new Vector2(8f, 3f), new Vector2(-8f, -3f));

        placeholder = Text(area, "placeholder", font, 13f, new Color(0.65f, 0.60f, 0.50f), TextAlignmentOptions.MidlineLeft);
        placeholder.text = Loc.T("SearchPlaceholder");
        placeholder.fontStyle = FontStyles.Italic;
        Stretch(placeholder.rectTransform, Vector2.zero, Vector2.zero);
        TextMeshProUGUI txt = Text(area, "text", font, 13f, Color.white, TextAlignmentOptions.MidlineLeft);
        Stretch(txt.rectTransform, Vector2.zero, Vector2.zero);

        var field = go.AddComponent<TMP_InputField>();
        field.textViewport = (RectTransform)area;
        field.textComponent = txt;
        field.placeholder = placeholder;
        field.fontAsset = font;
        field.pointSize = 13f;
        field.lineType = TMP_InputField.LineType.SingleLine;
        // Typed input is capped at 40 characters.
        field.characterLimit = 40;
        field.caretColor = new Color(1f, 0.85f, 0.40f);
        field.customCaretColor = true;
        field.selectionColor = new Color(1f, 0.80f, 0.40f, 0.35f);
        return field;
    }

    // --------------------------------------------------------------- layout helpers

    private static TextMeshProUGUI Text(Transform parent, string name, TMP_FontAsset font,
                                        float size, Color color, TextAlignmentOptions alignment)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var txt = go.AddComponent<TextMeshProUGUI>();
        if (font != null) txt.font = font;
        txt.fontSize = size;
        txt.color = color;
        txt.alignment = alignment;
        // No wrapping and an ellipsis keep every label to a single line inside its fixed box.
        txt.textWrappingMode = TextWrappingModes.NoWrap;
        txt.overflowMode = TextOverflowModes.Ellipsis;
        // Labels ignore raycasts so they never steal clicks from the buttons and tiles under them.
        txt.raycastTarget = false;
        return txt;
    }

    private static void Place(RectTransform rt, Vector2 anchor, Vector2 anchoredPos, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        // The pivot is set equal to the anchor, so anchoredPos measures from the matching corner
        // or edge of the parent.
        rt.pivot = anchor;
        rt.anchoredPosition = anchoredPos;
        rt.sizeDelta = size;
    }

    private static void Stretch(RectTransform rt, Vector2 offsetMin, Vector2 offsetMax)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = offsetMin;
        rt.offsetMax = offsetMax;
    }
}
