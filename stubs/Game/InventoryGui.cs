// Stand-in for the game's inventory screen (InventoryGui with its grids, elements, tooltips and click handlers).
// Not the real game. `new GameObject("InventoryGui").AddComponent<InventoryGui>()` builds the screen's objects in
// Awake (player grid, container panel with its name and stack-all button, scrollbar, crafting requirement list,
// the inventory element prefab) and makes the game's TMP fonts. Nothing is drawn; the state is plain: visible or
// not, the open container, the dragged item, the selected recipe. Crafting counts and consumes through the Player
// and Inventory, as the game does in its plainest form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_inventoryRoot;
    public RectTransform m_player;
    public RectTransform m_container;
    public TMP_Text m_containerName;
    public Button m_stackAllButton;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public GameObject[] m_recipeRequirementList = new GameObject[0];
    public Button m_craftButton;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public float m_craftDuration = 1f;
    public EffectList m_moveItemEffects = new EffectList();

    [NonSerialized] private bool m_visible;
    [NonSerialized] private Container m_currentContainer;
    [NonSerialized] private GameObject m_dragGo;
    [NonSerialized] private ItemDrop.ItemData m_dragItem;
    [NonSerialized] private Inventory m_dragInventory;
    [NonSerialized] private bool m_upgradeTab;
    [NonSerialized] private readonly List<(Recipe recipe, bool canCraft)> m_availableRecipes = new List<(Recipe, bool)>();
    [NonSerialized] private Recipe m_craftRecipe;
    [NonSerialized] private ItemDrop.ItemData m_craftUpgradeItem;
    // Switched on in the game's UI; here the host sets it through reflection.
#pragma warning disable CS0649
    [NonSerialized] private bool m_multiCrafting;
#pragma warning restore CS0649
    [NonSerialized] private int m_multiCraftAmount = 1;
    [NonSerialized] private float m_craftTimer = -1f;

    private void Awake()
    {
        instance = this;
        TMP_FontAsset averia = GuiParts.Font("Valheim-AveriaSerifLibre");
        GuiParts.Font("Valheim-Norse");
        GuiParts.Font("Valheim-Norsebold");
        Sprite panel = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));

        m_inventoryRoot = GuiParts.Rect("root", transform, new Vector2(1920f, 1080f));
        m_player = GuiParts.Rect("Player", m_inventoryRoot, new Vector2(590f, 300f), typeof(Image));
        m_player.anchoredPosition = new Vector2(0f, -150f);
        m_player.GetComponent<Image>().sprite = panel;
        m_playerGrid = GuiParts.Rect("PlayerGrid", m_player, new Vector2(570f, 280f)).gameObject.AddComponent<InventoryGrid>();

        m_container = GuiParts.Rect("Container", m_inventoryRoot, new Vector2(590f, 400f), typeof(Image));
        m_container.anchoredPosition = new Vector2(0f, 250f);
        Image containerBkg = m_container.GetComponent<Image>();
        containerBkg.sprite = panel;
        containerBkg.type = Image.Type.Sliced;
        m_containerName = GuiParts.Text("container_name", m_container, averia, "");
        m_stackAllButton = GuiParts.Button("StackAll", m_container, averia, "$inventory_stackall", typeof(UITooltip));
        m_containerGrid = GuiParts.Rect("ContainerGrid", m_container, new Vector2(570f, 300f)).gameObject.AddComponent<InventoryGrid>();
        RectTransform scroll = GuiParts.Rect("ContainerScroll", m_containerGrid.transform, new Vector2(10f, 300f), typeof(Image), typeof(Scrollbar));
        scroll.GetComponent<Image>().sprite = panel;
        RectTransform handle = GuiParts.Rect("Handle", GuiParts.Rect("Sliding Area", scroll, Vector2.zero), new Vector2(10f, 40f), typeof(Image));
        handle.GetComponent<Image>().sprite = panel;
        Scrollbar scrollbar = scroll.GetComponent<Scrollbar>();
        scrollbar.targetGraphic = scroll.GetComponent<Image>();
        scrollbar.handleRect = handle;
        scrollbar.direction = Scrollbar.Direction.BottomToTop;

        RectTransform crafting = GuiParts.Rect("Crafting", m_inventoryRoot, new Vector2(500f, 400f), typeof(Image));
        crafting.anchoredPosition = new Vector2(-600f, 0f);
        m_recipeRequirementList = Enumerable.Range(0, 4).Select(i => GuiParts.Requirement("res_" + i, crafting, averia)).ToArray();
        m_craftButton = GuiParts.Button("CraftButton", crafting, averia, "$inventory_craftbutton");
        m_tabCraft = GuiParts.Button("TabCraft", crafting, averia, "$inventory_craftbutton");
        m_tabUpgrade = GuiParts.Button("TabUpgrade", crafting, averia, "$inventory_upgradebutton");

        // The element prefab lives under an inactive holder, as a prefab would: it never wakes.
        RectTransform templates = GuiParts.Rect("templates", transform, Vector2.zero);
        templates.gameObject.SetActive(false);
        m_playerGrid.m_elementPrefab = GuiParts.Element(templates, averia, panel);
        m_containerGrid.m_elementPrefab = m_playerGrid.m_elementPrefab;

        m_playerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
        m_stackAllButton.onClick.AddListener(OnStackAll);
        m_craftButton.onClick.AddListener(OnCraftPressed);
        m_tabCraft.onClick.AddListener(OnTabCraftPressed);
        m_tabUpgrade.onClick.AddListener(OnTabUpgradePressed);
        m_container.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // The inventory key opens and closes the screen, Escape closes it; while open the selected recipe is updated.
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!m_visible)
        {
            if (player != null && ZInput.GetButtonDown("Inventory")) Show(null);
            return;
        }
        if (player == null || ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetButtonDown("Inventory"))
        {
            Hide();
            return;
        }
        UpdateRecipe(player, Time.deltaTime);
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public bool IsContainerOpen() => m_currentContainer != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        Player player = Player.m_localPlayer;
        m_visible = true;
        m_currentContainer = container;
        m_playerGrid.UpdateInventory(player != null ? player.GetInventory() : null, player, m_dragItem);
        m_containerGrid.UpdateInventory(container != null ? container.GetInventory() : null, null, m_dragItem);
        m_container.gameObject.SetActive(container != null);
        if (container != null) m_containerName.text = Localization.instance.Localize(container.m_name);
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_containerGrid.UpdateInventory(null, null, null);
        m_container.gameObject.SetActive(false);
        SetupDragItem(null, null);
        m_craftTimer = -1f;
    }

    // A click on a stack: Move sends it to the other side (the open container or the player), Select and Split
    // pick it up; a click while holding one puts it down there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Inventory inventory = grid.GetInventory();
        if (m_dragGo != null)
        {
            if (inventory != null && inventory != m_dragInventory) MoveItem(m_dragItem, m_dragInventory, inventory);
            else if (inventory != null && item == null) m_dragItem.m_gridPos = pos;
            SetupDragItem(null, null);
            return;
        }
        if (item == null || inventory == null) return;
        if (mod == InventoryGrid.Modifier.Move)
        {
            Inventory other = grid == m_playerGrid ? m_containerGrid.GetInventory() : m_playerGrid.GetInventory();
            if (other != null && MoveItem(item, inventory, other)) m_moveItemEffects.Create(transform.position, Quaternion.identity);
            return;
        }
        SetupDragItem(item, inventory);
    }

    private static bool MoveItem(ItemDrop.ItemData item, Inventory from, Inventory to)
    {
        if (!to.AddItem(item.Clone())) return false;
        from.RemoveItem(item);
        return true;
    }

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory)
    {
        if (m_dragGo != null) Destroy(m_dragGo);
        m_dragGo = item != null ? Instantiate(m_playerGrid.m_elementPrefab, transform) : null;
        m_dragItem = item;
        m_dragInventory = inventory;
    }

    // The stack-all button: every stack the open container already holds goes into its unfilled stacks.
    private void OnStackAll()
    {
        Player player = Player.m_localPlayer;
        if (m_currentContainer == null || player == null) return;
        Inventory to = m_currentContainer.GetInventory();
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems().ToList())
        {
            if (item.m_equipped || !to.HaveItem(item.m_shared.m_name)) continue;
            int amount = Mathf.Min(item.m_stack, to.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel));
            if (amount <= 0) continue;
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = amount;
            if (to.AddItem(part)) player.GetInventory().RemoveItem(item, amount);
        }
    }

    // ---- crafting ----------------------------------------------------------------------------------------------

    // The recipes of the station the player stands at (those without a station anywhere); on the upgrade tab only
    // those whose item the player carries.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel()
    {
        Player player = Player.m_localPlayer;
        if (player == null || ObjectDB.instance == null) return;
        CraftingStation station = player.GetCurrentCraftingStation();
        List<Recipe> recipes = ObjectDB.instance.m_recipes.Where(r => r.m_item != null
            && (r.m_craftingStation == null || (station != null && station.m_name == r.m_craftingStation.m_name))
            && (!m_upgradeTab || FindUpgradeItem(player, r) != null)).ToList();
        UpdateRecipeList(recipes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        m_availableRecipes.Clear();
        if (player == null) return;
        foreach (Recipe recipe in recipes) m_availableRecipes.Add((recipe, player.HaveRequirements(recipe, false, 1, 1)));
        if (m_craftRecipe == null || !recipes.Contains(m_craftRecipe)) m_craftRecipe = recipes.FirstOrDefault();
        m_craftUpgradeItem = m_upgradeTab && m_craftRecipe != null ? FindUpgradeItem(player, m_craftRecipe) : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        int quality = CraftQuality();
        SetupRequirementList(quality, player, true);
        m_craftButton.interactable = m_craftRecipe != null && player.HaveRequirements(m_craftRecipe, false, quality, CraftMultiplier());
        if (m_craftTimer < 0f) return;
        m_craftTimer += dt;
        if (m_craftTimer < m_craftDuration) return;
        m_craftTimer = -1f;
        DoCrafting(player);
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupRequirementList(int quality, Player player, bool allowedQuality)
    {
        int shown = 0;
        if (m_craftRecipe != null && allowedQuality)
            foreach (Piece.Requirement req in m_craftRecipe.m_resources)
                if (shown < m_recipeRequirementList.Length
                    && SetupRequirement(m_recipeRequirementList[shown].transform, req, player, true, quality, CraftMultiplier()))
                    shown++;
        for (int i = shown; i < m_recipeRequirementList.Length; i++) m_recipeRequirementList[i].SetActive(false);
    }

    // Shows one requirement as icon, name and "have/need" (red while short). False when it asks for nothing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
    {
        int need = req?.m_resItem != null ? req.GetAmount(quality) * craftMultiplier : 0;
        elementRoot.gameObject.SetActive(need > 0);
        if (need <= 0) return false;
        ItemDrop.ItemData item = req.m_resItem.m_itemData;
        elementRoot.Find("res_icon").GetComponent<Image>().sprite = item.GetIcon();
        elementRoot.Find("res_name").GetComponent<TMP_Text>().text = Localization.instance.Localize(item.m_shared.m_name);
        int have = player.GetInventory().CountItems(item.m_shared.m_name);
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        amount.text = have + "/" + need;
        amount.color = have < need ? Color.red : Color.white;
        return true;
    }

    public void OnTabCraftPressed()
    {
        m_upgradeTab = false;
        UpdateCraftingPanel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTabUpgradePressed()
    {
        m_upgradeTab = true;
        UpdateCraftingPanel();
    }

    // Starts crafting the selected recipe when the player has what it takes; UpdateRecipe finishes it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (player == null || m_craftRecipe == null || m_craftTimer >= 0f) return;
        if (player.HaveRequirements(m_craftRecipe, false, CraftQuality(), CraftMultiplier())) m_craftTimer = 0f;
    }

    // Pays for the selected recipe (one ingredient of a one-of recipe, else every requirement) and adds the
    // product, or raises the quality of the item being upgraded.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (m_craftRecipe?.m_item == null) return;
        int quality = CraftQuality();
        int multiplier = CraftMultiplier();
        Inventory inventory = player.GetInventory();
        if (!player.HaveRequirements(m_craftRecipe, false, quality, multiplier)) return;
        if (m_craftUpgradeItem != null && !inventory.GetAllItems().Contains(m_craftUpgradeItem)) return;
        int extra = 0;
        if (m_craftRecipe.m_requireOnlyOneIngredient)
        {
            ItemDrop.ItemData first = player.GetFirstRequiredItem(inventory, m_craftRecipe, quality, out int amount, out extra, multiplier);
            if (first == null) return;
            inventory.RemoveItem(first.m_shared.m_name, amount);
        }
        else player.ConsumeResources(m_craftRecipe.m_resources, quality, -1, multiplier);

        if (m_craftUpgradeItem != null)
        {
            m_craftUpgradeItem.m_quality = quality;
            return;
        }
        ItemDrop.ItemData crafted = m_craftRecipe.m_item.m_itemData.Clone();
        crafted.m_dropPrefab = m_craftRecipe.m_item.gameObject;
        crafted.m_stack = m_craftRecipe.m_amount * multiplier + extra;
        crafted.m_quality = quality;
        crafted.m_worldLevel = Game.m_worldLevel;
        if (!inventory.AddItem(crafted))
            ItemDrop.DropItem(crafted, crafted.m_stack, player.transform.position + player.transform.forward + Vector3.up, Quaternion.identity);
    }

    private int CraftMultiplier() => m_multiCrafting ? m_multiCraftAmount : 1;

    // An upgrade makes the next quality; a new item is made at quality 1.
    private int CraftQuality() => m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;

    private static ItemDrop.ItemData FindUpgradeItem(Player player, Recipe recipe) =>
        player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_name == recipe.m_item.m_itemData.m_shared.m_name);
}

// One grid of the inventory screen: the inventory it shows and what a click on a stack does.
public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public GameObject m_elementPrefab;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;

    [NonSerialized] private Inventory m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem) => m_inventory = inventory;

    public Inventory GetInventory() => m_inventory;
}

// One cell of a grid: the item's icon, stack size, quality and markers.
public class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public Image m_equiped;
    public Image m_queued;
    public Image m_noteleport;
    public Button m_button;
    public UITooltip m_tooltip;
}

// What the game shows while the pointer rests on a UI object.
public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 fixedPosition = default)
    {
        m_topic = topic;
        m_text = text;
        m_anchor = anchor;
        m_fixedPosition = fixedPosition;
    }
}

// Pointer clicks on a UI object: the right-click handler.
public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onRightClick;
}

// Builds the UI objects of the game's screens (the inventory screen and the build HUD).
internal static class GuiParts
{
    // The game's fonts are loaded assets; here each is made once and lives until the world is destroyed.
    internal static TMP_FontAsset Font(string name)
    {
        TMP_FontAsset font = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name == name);
        if (font != null) return font;
        font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name + " Material" };
        return font;
    }

    internal static RectTransform Rect(string name, Transform parent, Vector2 size, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = size;
        return rt;
    }

    internal static TMP_Text Text(string name, Transform parent, TMP_FontAsset font, string text)
    {
        TextMeshProUGUI tmp = Rect(name, parent, new Vector2(200f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
        tmp.font = font;
        tmp.fontSize = 18f;
        tmp.text = Localization.instance.Localize(text);
        return tmp;
    }

    internal static Button Button(string name, Transform parent, TMP_FontAsset font, string label, params Type[] components)
    {
        RectTransform rt = Rect(name, parent, new Vector2(120f, 30f), new[] { typeof(Image), typeof(Button) }.Concat(components).ToArray());
        Text("Text", rt, font, label);
        var button = rt.GetComponent<Button>();
        button.targetGraphic = rt.GetComponent<Image>();
        return button;
    }

    // A requirement row as the crafting list and the build HUD show it: res_icon, res_name, res_amount.
    internal static GameObject Requirement(string name, Transform parent, TMP_FontAsset font)
    {
        RectTransform rt = Rect(name, parent, new Vector2(64f, 90f));
        Rect("res_icon", rt, new Vector2(48f, 48f), typeof(Image));
        Text("res_name", rt, font, "");
        Text("res_amount", rt, font, "");
        return rt.gameObject;
    }

    // The inventory element prefab: a 64x64 cell with a background, button, tooltip and click handler, and the
    // icon, amount, quality, equipped, queued and no-teleport children.
    internal static GameObject Element(Transform parent, TMP_FontAsset font, Sprite background)
    {
        RectTransform rt = Rect("InventoryElement", parent, new Vector2(64f, 64f),
            typeof(Image), typeof(Button), typeof(UITooltip), typeof(UIInputHandler), typeof(InventoryElement));
        rt.GetComponent<Image>().sprite = background;
        InventoryElement element = rt.GetComponent<InventoryElement>();
        element.m_button = rt.GetComponent<Button>();
        element.m_button.targetGraphic = rt.GetComponent<Image>();
        element.m_tooltip = rt.GetComponent<UITooltip>();
        element.m_icon = Rect("icon", rt, new Vector2(48f, 48f), typeof(Image)).GetComponent<Image>();
        element.m_amount = Text("amount", rt, font, "");
        element.m_quality = Text("quality", rt, font, "");
        element.m_equiped = Rect("equiped", rt, new Vector2(64f, 64f), typeof(Image)).GetComponent<Image>();
        element.m_queued = Rect("queued", rt, new Vector2(64f, 64f), typeof(Image)).GetComponent<Image>();
        element.m_noteleport = Rect("noteleport", rt, new Vector2(24f, 24f), typeof(Image)).GetComponent<Image>();
        return rt.gameObject;
    }
}
