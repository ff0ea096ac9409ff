// Stand-in for the game's content (its item and piece prefabs). Not the real game: a small set with the names the
// plug-in looks up (items, chests, CargoCrate, crafting stations, material sources, the Hammer's piece table), kept
// under an inactive holder so that no prefab's Awake runs. Rebuilt when the holder was destroyed (a fresh world).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class Content
{
    // Prefab name, English name, max stack size. Ores and metals (stack 30) cannot be teleported.
    internal static readonly (string Prefab, string Name, int MaxStack)[] ItemDefs =
    {
        ("Wood", "Wood", 50), ("FineWood", "Fine wood", 50), ("RoundLog", "Core wood", 50), ("ElderBark", "Ancient bark", 50),
        ("YggdrasilWood", "Yggdrasil wood", 50), ("Blackwood", "Blackwood", 50), ("Ashwood", "Ashwood", 50), ("Coal", "Coal", 50),
        ("CopperOre", "Copper ore", 30), ("Copper", "Copper", 30), ("TinOre", "Tin ore", 30), ("Tin", "Tin", 30),
        ("IronScrap", "Scrap iron", 30), ("Iron", "Iron", 30), ("BlackMarble", "Black marble", 50),
        ("LeatherScraps", "Leather scraps", 50), ("Resin", "Resin", 50), ("Stone", "Stone", 50),
        ("RawMeat", "Boar meat", 20), ("CookedMeat", "Cooked boar meat", 20), ("MeadBaseTasty", "Mead base: Tasty", 10),
        ("MeadTasty", "Tasty mead", 10), ("Club", "Club", 1), ("Hammer", "Hammer", 1),
    };

    private static GameObject s_holder;
    private static Mesh s_box;
    private static readonly List<GameObject> s_items = new List<GameObject>();
    private static readonly List<GameObject> s_pieces = new List<GameObject>();

    internal static GameObject Holder { get { Build(); return s_holder; } }
    internal static List<GameObject> Items { get { Build(); return s_items; } }
    internal static List<GameObject> Pieces { get { Build(); return s_pieces; } }

    private static void Build()
    {
        if (s_holder != null) return;
        s_items.Clear();
        s_pieces.Clear();
        s_holder = new GameObject("GameContent");
        s_holder.SetActive(false);
        Object.DontDestroyOnLoad(s_holder);
        s_box = BoxMesh();

        var table = New("_HammerPieceTable").AddComponent<PieceTable>();
        foreach (var (prefab, _, max) in ItemDefs)
        {
            var go = New(prefab);
            go.AddComponent<ZNetView>();
            var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + prefab.ToLowerInvariant();
            shared.m_maxStackSize = max;
            shared.m_teleportable = max != 30;
            shared.m_icons = new[] { Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = prefab }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f)) };
            if (prefab == "Hammer") shared.m_buildPieces = table;
            s_items.Add(go);
        }

        Material dark = Mat("darkwood", "Custom/Piece", new Color(0.25f, 0.17f, 0.1f)), pine = Mat("wood", "Custom/Piece", new Color(0.6f, 0.45f, 0.28f));
        Material stone = Mat("stone", "Custom/Piece", new Color(0.5f, 0.5f, 0.5f)), marble = Mat("blackmarble", "Custom/Piece", new Color(0.1f, 0.1f, 0.12f));
        Material iron = Mat("ironchest", "Custom/Piece", new Color(0.3f, 0.3f, 0.32f)), rock = Mat("rock", "Custom/StaticRock", new Color(0.4f, 0.4f, 0.38f));
        const WearNTear.MaterialType Wood = WearNTear.MaterialType.Wood, Stone = WearNTear.MaterialType.Stone;
        const Piece.PieceCategory Crafting = Piece.PieceCategory.Crafting, Building = Piece.PieceCategory.BuildingWorkbench,
            Furniture = Piece.PieceCategory.Furniture;

        var workbench = Station(MakePiece("piece_workbench", pine, Wood, 400f, null, Crafting, ("Wood", 10)));
        var forge = Station(MakePiece("forge", stone, Stone, 1000f, workbench, Crafting, ("Stone", 4), ("Coal", 4), ("Wood", 10), ("Copper", 6)));
        var blackforge = Station(MakePiece("blackforge", marble, Stone, 1500f, forge, Crafting, ("Copper", 10), ("BlackMarble", 15)));
        MakePiece("wood_floor", pine, Wood, 200f, workbench, Building, ("Wood", 1));
        MakePiece("wood_beam", pine, Wood, 200f, workbench, Building, ("Wood", 2));
        MakePiece("wood_pole", pine, Wood, 200f, workbench, Building, ("Wood", 1));
        MakePiece("darkwood_beam", dark, Wood, 400f, workbench, Building, ("Wood", 2), ("Resin", 1));
        MakePiece("darkwood_pole", dark, Wood, 400f, workbench, Building, ("Wood", 1), ("Resin", 1));
        Chest(MakePiece("piece_chest_wood", pine, Wood, 200f, workbench, Furniture, ("Wood", 10)), 5, 2);
        Chest(MakePiece("piece_chest", iron, Wood, 1000f, forge, Furniture, ("FineWood", 10), ("Iron", 2)), 6, 4);
        Chest(MakePiece("piece_chest_blackmetal", iron, WearNTear.MaterialType.Iron, 1500f, forge, Furniture, ("FineWood", 10), ("Iron", 6)), 8, 4);
        // No stonecutter is built, so these stone and black marble pieces need no station here. In
        // the game they are built at a stonecutter.
        MakePiece("stone_wall_2x1", stone, Stone, 1000f, null, Building, ("Stone", 3));
        MakePiece("piece_stone", stone, Stone, 1000f, null, Building, ("Stone", 2));
        MakePiece("piece_blackmarble_2x1", marble, Stone, 1500f, null, Building, ("BlackMarble", 4));
        MakePiece("blackmarble_floor", marble, Stone, 1500f, null, Building, ("BlackMarble", 6));
        table.m_pieces.AddRange(s_pieces);

        foreach (var name in new[] { "Rock_3", "Rock_4", "rock4_forest", "Rock_7" }) s_pieces.Add(Model(name, rock));
        var crate = Model("CargoCrate", pine);
        crate.AddComponent<ZNetView>();
        var container = crate.AddComponent<Container>();
        (container.m_name, container.m_width, container.m_height) = ("$ship_cargo", 4, 4);
        crate.AddComponent<Rigidbody>();
        s_pieces.Add(crate);
    }

    private static GameObject New(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(s_holder.transform, false);
        return go;
    }

    // An object with a "model" child that renders a box with the material.
    private static GameObject Model(string name, Material material)
    {
        var go = New(name);
        var model = new GameObject("model");
        model.transform.SetParent(go.transform, false);
        model.AddComponent<MeshFilter>().sharedMesh = s_box;
        model.AddComponent<MeshRenderer>().sharedMaterial = material;
        go.AddComponent<BoxCollider>().size = Vector3.one;
        return go;
    }

    private static GameObject MakePiece(string name, Material material, WearNTear.MaterialType type, float health,
        CraftingStation station, Piece.PieceCategory category, params (string Item, int Amount)[] cost)
    {
        var go = Model(name, material);
        go.AddComponent<ZNetView>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = "$" + (name.StartsWith("piece_") ? name : "piece_" + name);
        piece.m_category = category;
        piece.m_craftingStation = station;
        piece.m_resources = cost.Select(c => new Piece.Requirement
        {
            m_resItem = s_items.Find(i => i.name == c.Item).GetComponent<ItemDrop>(), m_amount = c.Amount,
        }).ToArray();
        var wear = go.AddComponent<WearNTear>();
        (wear.m_health, wear.m_materialType, wear.m_new) = (health, type, go.transform.Find("model").gameObject);
        s_pieces.Add(go);
        return go;
    }

    private static CraftingStation Station(GameObject go)
    {
        var station = go.AddComponent<CraftingStation>();
        station.m_name = go.GetComponent<Piece>().m_name;
        return station;
    }

    private static void Chest(GameObject go, int width, int height)
    {
        var container = go.AddComponent<Container>();
        (container.m_name, container.m_width, container.m_height) = (go.GetComponent<Piece>().m_name, width, height);
    }

    private static Material Mat(string name, string shader, Color color)
    {
        var texture = new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = name + "_d" };
        texture.SetPixels(Enumerable.Repeat(color, 64).ToArray());
        var material = new Material(Shader.Find(shader)) { name = name };
        material.SetColor("_Color", Color.white);
        material.SetTexture("_MainTex", texture);
        material.SetTexture("_BumpMap", null);
        material.SetFloat("_Metallic", 0f);
        material.SetFloat("_Glossiness", 0.2f);
        material.SetColor("_EmissionColor", Color.black);
        material.SetTexture("_EmissionMap", null);
        return material;
    }

    // A unit box standing on the origin.
    private static Mesh BoxMesh()
    {
        var corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1) & 1, ((i >> 2) & 1) - 0.5f)).ToArray();
        int[][] quads = { new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 } };
        var mesh = new Mesh { name = "box", vertices = corners };
        mesh.triangles = quads.SelectMany(q => new[] { q[0], q[1], q[2], q[0], q[2], q[3] }).ToArray();
        mesh.RecalculateNormals();
        return mesh;
    }
}
