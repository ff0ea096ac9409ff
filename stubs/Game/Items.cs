// Stand-in for the game's items, inventories and building pieces (ItemDrop, Inventory, Container, ObjectDB, Piece,
// PieceTable, Recipe, CraftingStation, WearNTear, PrivateArea). Not the real game; the plainest behaviour the
// plug-in rests on: inventories that stack, count, remove and report room, drops saved in their ZDO, pieces that
// tell when they are destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public bool m_teleportable = true;
            public bool m_questItem;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        // The stack is independent; the shared data stays shared, as in the game.
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = m_customData != null ? new Dictionary<string, string>(m_customData) : new Dictionary<string, string>();
            return copy;
        }

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
    }

    private static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    [NonSerialized] private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name.Replace("(Clone)", "").Trim()) : null;
        if (prefab != null) m_itemData.m_dropPrefab = prefab;
        s_instances.Add(this);
        Load();
    }

    private void OnDestroy() => s_instances.Remove(this);

    public bool IsPiece() => GetComponent<Piece>() != null;

    /// <summary>
    /// Only stack and quality are read from the ZDO here. The game's item drop also restores
    /// durability, variant and crafter from it.
    /// </summary>
    public void Load()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        var zdo = m_nview.GetZDO();
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
    }

    /// <summary>
    /// Only stack and quality are written here, and only by the owner. The game's drop saves
    /// durability, variant and crafter as well.
    /// </summary>
    private void Save()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        var zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
    }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.Save();
        return drop;
    }
}

// A grid of item stacks. AddItem is all-or-nothing: it merges into unfilled stacks of the same item, then takes free
// cells in row order.
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;
    public Action m_onChanged;

    /// <summary>
    /// The name and background are dropped here. The game's inventory keeps both.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;
    public void Changed() => m_onChanged?.Invoke();

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public int FindFreeStackSpace(string name, float worldLevel) =>
        m_inventory.Where(i => i.m_shared.m_name == name && i.m_worldLevel == worldLevel)
            .Sum(i => Math.Max(0, i.m_shared.m_maxStackSize - i.m_stack));

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        return OpenStacks(item).Sum(i => i.m_shared.m_maxStackSize - i.m_stack)
            + GetEmptySlots() * item.m_shared.m_maxStackSize >= stack;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !CanAddItem(item)) return false;
        int left = item.m_stack, max = item.m_shared.m_maxStackSize;
        foreach (var stack in OpenStacks(item).ToList())
        {
            int moved = Math.Min(left, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += moved;
            left -= moved;
            if (left == 0) break;
        }
        while (left > 0)
        {
            var part = left > max ? item.Clone() : item;
            part.m_stack = Math.Min(left, max);
            left -= part.m_stack;
            part.m_gridPos = FindEmptySlot();
            m_inventory.Add(part);
        }
        Changed();
        return true;
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_worldLevel = Game.m_worldLevel;
        return AddItem(item) ? item : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        Matching(name, quality, matchWorldLevel).Sum(i => i.m_stack);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveItem(string name, bool matchWorldLevel = true) => Matching(name, -1, matchWorldLevel).Any();

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in Matching(name, itemQuality, worldLevelBased).ToList())
        {
            if (amount <= 0) break;
            int taken = Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(item.m_stack, amount);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    private IEnumerable<ItemDrop.ItemData> Matching(string name, int quality, bool matchWorldLevel) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality)
                               && (!matchWorldLevel || i.m_worldLevel >= Game.m_worldLevel));

    private IEnumerable<ItemDrop.ItemData> OpenStacks(ItemDrop.ItemData item) =>
        m_inventory.Where(i => i != item && i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality
                               && i.m_worldLevel == item.m_worldLevel && i.m_stack < i.m_shared.m_maxStackSize);

    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    [NonSerialized] private Inventory m_inventory;

    /// <summary>
    /// The inventory lives only in memory here and never touches a ZDO. The game's container loads
    /// and saves its items through its ZDO, so contents there survive a reload and are shared
    /// between peers.
    /// </summary>
    private void Awake() => m_inventory = new Inventory(m_name, null, m_width, m_height);

    public Inventory GetInventory() => m_inventory;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        if (m_items.Count == 0) m_items.AddRange(Content.Items);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p != null && p.name == name);
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Max }

    public enum ComfortGroup { None, Fire, Bed, Banner, Chair, Table }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public Sprite m_icon;
    public string m_name = "";
    public string m_description = "";
    public bool m_enabled = true;
    public PieceCategory m_category;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

// A ScriptableObject in the game; the plug-in does not rely on that.
public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public bool m_upgrader;
}

// Removal goes to the owner as "RPC_Remove"; the owner destroys the piece, telling m_onDestroyed first.
public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble }

    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;
    public GameObject m_snow;
    public GameObject m_snowWorn;
    public GameObject m_snowBroken;
    public GameObject[] m_fragmentRoots;
    public List<Renderer> m_nonSolidRenderers = new List<Renderer>();
    public bool m_supports = true;
    public float m_health = 100f;
    public MaterialType m_materialType;
    public Action m_onDestroyed;
    [NonSerialized] private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null) m_nview.Register<bool>("RPC_Remove", RPC_Remove);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Remove(bool blockDrop = false)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Remove", blockDrop);
    }

    private void RPC_Remove(long sender, bool blockDrop)
    {
        // blockDrop is ignored and nothing drops here. In the game, a removal without blockDrop
        // drops the piece's resources.
        if (m_nview.IsOwner()) Destroy();
    }

    // What the game does when the piece breaks or is removed.
    public void Destroy()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_onDestroyed?.Invoke();
        m_nview.Destroy();
    }
}

// A ward: inside its radius only a permitted player has access (m_allowed, set by the host).
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    public bool m_allowed;

    private void Awake() => s_allAreas.Add(this);
    private void OnDestroy() => s_allAreas.Remove(this);

    /// <summary>
    /// flash and wardCheck are ignored here. In the game, a refused check with flash set makes the
    /// ward's shield flash.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (var area in s_allAreas)
        {
            var at = area.transform.position;
            float dx = at.x - point.x, dz = at.z - point.z;
            if (!area.m_allowed && Mathf.Sqrt(dx * dx + dz * dz) < area.m_radius + radius) return false;
        }
        return true;
    }
}
