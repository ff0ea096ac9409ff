/*
 * Builds template prefabs for every drawer kind and for the ledger by cloning a vanilla chest,
 * stripping it down and adding generated models, colliders and components, then registers them in
 * the ZNetScene under their current and legacy names. Build resets all the shared static state
 * (drawer list, ledger, holder, scene) and ends by calling TryFinalize. TryFinalize changes
 * nothing until ObjectDB has items and the hammer's build table is reachable, so a later call can
 * still complete the insertion. ApplySize and RenderIcons work on the prefabs collected by the
 * last Build. Costs and crafting stations come from config strings, with fallbacks to default
 * values.
 */
namespace ArcadeDrawers;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArcadeDrawers.Visuals;
using TMPro;
using UnityEngine;

internal static class DrawerPrefabs
{
    // ------------------------------------------------------------------
    //  Identity
    // ------------------------------------------------------------------

    internal const string LedgerPrefabName = "arcade_drawer_ledger";
    /// <summary>
    /// Older name for the ledger: RegisterInScene maps its hash to the current ledger prefab, and
    /// TryFinalize treats it as one of ours when clearing the build table.
    /// </summary>
    internal const string LegacyLedgerPrefabName = "velsavik_drawer_ledger";

    /// <summary>
    /// Used when a tier's source chest is missing or lacks Piece or WearNTear. It is also the
    /// ledger's only source and the last anchor candidate in TryFinalize.
    /// </summary>
    private const string FallbackSource = "piece_chest_wood";

    /// <summary>
    /// Private dictionary keyed by the stable hash of a prefab name, read by reflection in
    /// RegisterInScene. If the field is not found, this is null and registration logs an error
    /// instead of throwing.
    /// </summary>
    private static readonly FieldInfo NamedPrefabsField =
        typeof(ZNetScene).GetField("m_namedPrefabs",
            BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Holds only the kinds whose build returned a prefab. TryFinalize, ApplySize and RenderIcons
    /// all iterate it.
    /// </summary>
    private static readonly List<(DrawerKind Kind, GameObject Prefab)> Drawers = [];
    private static GameObject? _ledger;
    /// <summary>
    /// Inactive, persistent parent of every clone, so the templates stay inactive in the hierarchy
    /// and survive scene loads.
    /// </summary>
    private static GameObject? _holder;
    /// <summary>
    /// Kept so FindStation, which receives no scene, can look up station prefabs.
    /// </summary>
    private static ZNetScene? _scene;

    // ------------------------------------------------------------------
    //  Building
    // ------------------------------------------------------------------

    internal static void Build(ZNetScene scene)
    {
        _scene = scene;
        Drawers.Clear();
        _ledger = null;
        ModelKit.ReleaseCreated();  // anything cached points inside the holder about to die
        // Object.Destroy is deferred to the end of the frame, so the old generation briefly
        // coexists with the new one; RegisterInScene drops same-named entries so that lookups
        // resolve to the new prefabs.
        if (_holder != null) Object.Destroy(_holder);

        _holder = new GameObject("ArcadeDrawers_Holder");
        _holder.SetActive(false);
        Object.DontDestroyOnLoad(_holder);

        // Each kind is built inside its own try, so a failure loses only that kind. A null prefab
        // is neither registered nor listed.
        foreach (var kind in DrawerKind.All())
        {
            try
            {
                var prefab = BuildDrawer(scene, kind);
                if (prefab == null) continue;
                RegisterInScene(scene, prefab, kind.LegacyPrefabName);
                Drawers.Add((kind, prefab));
            }
            catch (System.Exception ex)
            {
                ArcadeDrawersPlugin.Log.LogError($"Building the {kind.Name} failed: {ex}");
            }
        }

        try
        {
            _ledger = BuildLedger(scene);
            if (_ledger != null) RegisterInScene(scene, _ledger, LegacyLedgerPrefabName);
        }
        catch (System.Exception ex)
        {
            ArcadeDrawersPlugin.Log.LogError($"Building the Drawer Ledger failed: {ex}");
        }

        ArcadeDrawersPlugin.Log.LogInfo(
            $"{Drawers.Count} drawers and {(_ledger != null ? "the" : "no")} ledger created.");
        // Succeeds only if ObjectDB has already loaded; otherwise it returns and leaves the build
        // table unchanged.
        TryFinalize();
    }

    // ------------------------------------------------------------------
    //  Source
    // ------------------------------------------------------------------

    private static GameObject? Source(ZNetScene scene, string name)
    {
        // Example: if the tier's source name is absent from the scene, the wooden chest is tried
        // instead. If that chest also lacks Piece or WearNTear, the result is null.
        var go = scene.GetPrefab(name);
        if (go == null || go.GetComponent<Piece>() == null || go.GetComponent<WearNTear>() == null)
            go = scene.GetPrefab(FallbackSource);
        return go != null && go.GetComponent<Piece>() != null && go.GetComponent<WearNTear>() != null
            ? go
            : null;
    }

    /// <summary>
    /// Clones the vanilla chest keeping only its networking, piece and damage handling. Every other
    /// behaviour, every child and the root colliders are removed, and an empty model root is added.
    /// </summary>
    private static GameObject StrippedClone(
        GameObject source,
        string name,
        float health,
        WearNTear.MaterialType material,
        out Transform model)
    {
        // Parenting to the holder with worldPositionStays false requires Build to have created
        // _holder first. This is why only the build methods, which Build calls afterwards, reach
        // this point.
        var go = Object.Instantiate(source, _holder!.transform, false);
        go.name = name;
        var root = go.transform;

        foreach (var mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb is ZNetView or Piece or WearNTear) continue;
            // DestroyImmediate is used because the clone is modified and measured within the same
            // frame. A deferred Destroy would leave these components in place while that happens.
            Object.DestroyImmediate(mb);
        }

        // Everything still attached goes away.
        for (var i = root.childCount - 1; i >= 0; i--)
            Object.DestroyImmediate(root.GetChild(i).gameObject);

        // The root colliders of the clone are the vanilla ones: we want a solid box we shape ourselves.
        foreach (var col in go.GetComponents<Collider>()) Object.DestroyImmediate(col);

        // Nulls every visual-state and fragment reference, empties the non-solid renderer list,
        // and then applies the caller's health and material.
        var wnt = go.GetComponent<WearNTear>();
        wnt.m_new = null;
        wnt.m_worn = null;
        wnt.m_broken = null;
        wnt.m_wet = null;
        wnt.m_snow = null;
        wnt.m_snowWorn = null;
        wnt.m_snowBroken = null;
        wnt.m_fragmentRoots = null;
        wnt.m_nonSolidRenderers?.Clear();
        wnt.m_health = health;
        wnt.m_materialType = material;

        var piece = go.GetComponent<Piece>();
        // The category set here is overwritten by TryFinalize with BuildCategory.Get(), and
        // comfort is zeroed.
        piece.m_enabled = true;
        piece.m_category = Piece.PieceCategory.Furniture;
        piece.m_comfort = 0;
        piece.m_comfortGroup = Piece.ComfortGroup.None;

        // The model root copies the piece's layer, so colliders and triggers added under it share
        // that layer.
        var modelGo = new GameObject("model") { layer = go.layer };
        model = modelGo.transform;
        model.SetParent(root, false);

        return go;
    }

    // ------------------------------------------------------------------
    //  Drawers
    // ------------------------------------------------------------------

    private static GameObject? BuildDrawer(ZNetScene scene, DrawerKind kind)
    {
        var source = Source(scene, kind.Tier.SourcePrefab);
        if (source == null)
        {
            ArcadeDrawersPlugin.Log.LogError($"No vanilla chest to build the {kind.Name} from.");
            return null;
        }

        // Here root is the empty model transform, not the clone's root. Scaling it therefore
        // scales the geometry, the box collider and the compartment triggers together.
        var go = StrippedClone(source, kind.PrefabName, kind.Tier.Health, kind.Tier.Material, out var root);

        // The drawer supports the pieces built against it.
        go.GetComponent<WearNTear>().m_supports = true;

        var size = ModConfig.DrawerSize.Value;
        // Example: with a size of 1.5, the model and everything under it become 1.5 times larger.
        root.localScale = Vector3.one * size;

        // The returned cells line up with slot indices. cells[0] is read below, so an empty list
        // throws, and Build's catch then logs this kind.
        var cells = DrawerModel.Build(scene, root, kind.Tier, kind.Layout);

        // The door geometry is a solid box: clicking on a shelf gap or on an open compartment
        // still targets the drawer.
        ModelKit.AddBoxCollider(
            root, new Vector3(0, 0.5f, -0.01f), new Vector3(1f, 1f, 0.46f), Quaternion.identity);

        // One trigger per compartment, local to the drawer.
        for (var i = 0; i < cells.Count; i++)
        {
            // The box collider's front face lies at z = -0.01 + 0.46/2 = 0.22. A trigger centred
            // at 0.235 and 0.03 deep therefore spans 0.22 to 0.25, just in front of the doors.
            var trigger = new GameObject($"compartment{i}");
            trigger.layer = go.layer;
            trigger.transform.SetParent(root, false);
            trigger.transform.localPosition = new Vector3(
                cells[i].Center.x,
                cells[i].Center.y,
                0.235f);
            trigger.AddComponent<BoxCollider>().size =
                new Vector3(cells[i].Size.x, cells[i].Size.y, 0.03f);
            // Slot i here matches index i in m_faces below.
            trigger.AddComponent<DrawerSlot>().m_slot = i;
        }

        // Snap points go on the unscaled clone root, so the drawer size is passed in to scale
        // their positions by hand.
        AddSnapPoints(go.transform, size);

        var piece = go.GetComponent<Piece>();
        piece.m_name = kind.Name;
        piece.m_description = kind.Layout.Slots == 1
            ? Loc.T("DrawerDescSingle")
            : Loc.T("DrawerDescMulti", kind.Layout.Slots);

        // m_scale records the size the prefab was built at, and m_cellSize is taken from the first
        // cell.
        var drawer = go.AddComponent<Drawer>();
        drawer.m_tier = kind.Tier.Number;
        drawer.m_layout = kind.Layout.Index;
        drawer.m_faces = cells.Select(c => c.Face).ToArray();
        drawer.m_cellSize = cells[0].Size;
        drawer.m_scale = size;
        return go;
    }

    // ------------------------------------------------------------------
    //  Ledger
    // ------------------------------------------------------------------

    private static GameObject? BuildLedger(ZNetScene scene)
    {
        var source = Source(scene, FallbackSource);
        if (source == null) return null;

        // The ledger always comes from the wooden chest, with fixed values of 800 health and stone
        // material.
        var go = StrippedClone(
            source,
            LedgerPrefabName,
            800f,
            WearNTear.MaterialType.Stone,
            out var root);

        LedgerModel.Build(scene, root);

        // Generous collider so the ledger opens even when the aim lands on a paper edge.
        ModelKit.AddBoxCollider(
            root, LedgerModel.ColliderCenter, LedgerModel.ColliderSize, Quaternion.identity);

        var piece = go.GetComponent<Piece>();
        piece.m_name = Loc.T("LedgerName");
        piece.m_description = Loc.T("LedgerDesc");

        go.AddComponent<Ledger>();
        return go;
    }

    // ------------------------------------------------------------------
    //  Shared
    // ------------------------------------------------------------------

    /// <summary>
    /// Connection points at the eight corners of the drawer's box, scaled with the drawer.
    /// </summary>
    private static void AddSnapPoints(Transform root, float scale)
    {
        // Example: with width W, depth D, height H and scale s, the points sit at x = ±W/2·s, y =
        // 0 or H·s and z = ±D/2·s, which gives 2×2×2 = 8 points.
        var halfWidth = DrawerModel.Width / 2f * scale;
        var halfDepth = DrawerModel.Depth / 2f * scale;
        var heights = new[] { 0f, DrawerModel.Height * scale };
        var spans = new[] { -halfWidth, halfWidth };
        var depths = new[] { -halfDepth, halfDepth };

        foreach (var y in heights)
            foreach (var x in spans)
                foreach (var z in depths)
                {
                    var snap = new GameObject("_snappoint");
                    snap.layer = root.gameObject.layer;
                    snap.tag = "snappoint";
                    snap.transform.SetParent(root, false);
                    snap.transform.localPosition = new Vector3(x, y, z);
                }
    }

    // ------------------------------------------------------------------
    //  Pieces
    // ------------------------------------------------------------------

    /// <summary>
    /// Adds the pieces to the hammer's build table once the object database has loaded, with
    /// their category, requirements and crafting stations.
    /// </summary>
    internal static void TryFinalize()
    {
        // Nothing was built, so there is nothing to add.
        if (Drawers.Count == 0 && _ledger == null) return;

        var odb = ObjectDB.instance;
        if (odb == null || odb.m_items.Count == 0) return;

        var hammer = odb.GetItemPrefab("Hammer");
        var table = hammer != null
            ? hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces
            : null;
        if (table == null) return;

        // Contains the current drawer names and both ledger names.
        var ours = new HashSet<string>(
            Drawers.Select(d => d.Prefab.name)) { LedgerPrefabName, LegacyLedgerPrefabName };

        // Drop stale entries first: a rebuild replaces the prefabs and any reference to the
        // previous generation must leave before it is used for sorting or re-inserted.
        table.m_pieces.RemoveAll(p => p == null || ours.Contains(p.name));

        var category = BuildCategory.Get();

        // Every built prefab gets the category, including drawers that are never inserted into the
        // table below.
        foreach (var drawer in Drawers.Select(d => d.Prefab).Concat(new[] { _ledger })
                                      .Where(p => p != null))
            drawer!.GetComponent<Piece>().m_category = category;

        // Sit right after the vanilla chest tiers in the table.
        var anchor = new[] { "piece_chest_blackmetal", "piece_chest", FallbackSource }
            .Select(name => table.m_pieces.FindIndex(p => p.name == name))
            .DefaultIfEmpty(-1)
            .Max();
        // Inserts right after the highest-placed vanilla chest found, or at the end if none is
        // found. Example: with piece_chest at 38 and piece_chest_blackmetal at 40, insertion
        // starts at 41.
        var at = anchor >= 0 ? anchor + 1 : table.m_pieces.Count;

        if (_ledger != null)
        {
            var piece = _ledger.GetComponent<Piece>();
            piece.m_resources = ParseRequirements(
                odb, ModConfig.LedgerRequirements.Value, "Wood:10,LeatherScraps:4,Resin:4",
                "Drawer Ledger");
            piece.m_craftingStation = FindStation(ModConfig.LedgerStation.Value, "Drawer Ledger");
            // The ledger takes the first position. The post-increment means the drawers follow it
            // in order.
            table.m_pieces.Insert(at++, _ledger);
        }

        foreach (var drawer in Drawers)
        {
            var kind = drawer.Kind;
            var tier = ModConfig.Tier(kind.Tier);
            var piece = drawer.Prefab.GetComponent<Piece>();

            // Only the single layout takes its cost from the tier setting; the others use their default.
            var single = kind.Layout == LayoutDef.Single;
            // The default recipe is indexed by layout, and it also serves as the fallback when the
            // configured string yields nothing.
            var recipe = kind.Tier.Requirements[kind.Layout.Index];
            piece.m_resources = ParseRequirements(
                odb,
                single ? tier.Requirements.Value : recipe,
                recipe,
                kind.Name);
            piece.m_craftingStation = FindStation(tier.Station.Value, kind.Name);

            // Only single-layout drawers of enabled tiers enter the table. Other layouts still get
            // costs and stations and remain registered in the scene.
            if (single && tier.Enabled.Value) table.m_pieces.Insert(at++, drawer.Prefab);
        }
    }

    // ------------------------------------------------------------------
    //  Size
    // ------------------------------------------------------------------

    /// <summary>
    /// Applies the configured size to the drawer prefabs and to every drawer already placed.
    /// </summary>
    internal static void ApplySize()
    {
        var scale = ModConfig.DrawerSize.Value;

        // Resizes the templates first, so new placements use the new size, then the drawers
        // already placed. Destroyed entries are skipped.
        foreach (var drawer in Drawers)
            if (drawer.Prefab != null) Drawer.Resize(drawer.Prefab, scale);

        foreach (var drawer in Drawer.All.Where(d => d != null).ToList())
            Drawer.Resize(drawer.gameObject, scale);
    }

    // ------------------------------------------------------------------
    //  Icons
    // ------------------------------------------------------------------

    /// <summary>Renders the models to the piece icons the build menu shows.</summary>
    internal static void RenderIcons()
    {
        foreach (var prefab in Drawers.Select(d => d.Prefab).Concat(new[] { _ledger })
                                      .Where(p => p != null))
        {
            // If no icon is rendered, the piece keeps the icon it had.
            var icon = IconRenderer.Render(prefab!);
            if (icon != null) prefab!.GetComponent<Piece>().m_icon = icon;
        }
    }

    // ------------------------------------------------------------------
    //  Piece parsing
    // ------------------------------------------------------------------

    private static CraftingStation? FindStation(string name, string what)
    {
        name = (name ?? string.Empty).Trim();
        // A blank name means no station is required, and no warning is logged.
        if (name.Length == 0) return null;

        // An unknown name, or a missing scene, gives null with a warning, so the piece then needs
        // no station.
        var station = _scene != null ? _scene.GetPrefab(name)?.GetComponent<CraftingStation>() : null;
        if (station == null)
            ArcadeDrawersPlugin.Log.LogWarning($"{what}: crafting station '{name}' not found, none required.");
        return station;
    }

    private static Piece.Requirement[] ParseRequirements(
        ObjectDB odb, string raw, string fallback, string what)
    {
        // The fallback is parsed only if it differs from raw, which avoids parsing and warning
        // twice. If both yield nothing, the cost becomes 10 Wood.
        var list = Parse(odb, raw, what);
        if (list.Count == 0 && raw != fallback)
        {
            ArcadeDrawersPlugin.Log.LogWarning($"{what}: no valid requirements, using the default cost.");
            list = Parse(odb, fallback, what);
        }
        if (list.Count == 0)
            list.Add(new Piece.Requirement
            {
                m_resItem = odb.GetItemPrefab("Wood").GetComponent<ItemDrop>(),
                m_amount = 10,
                m_recover = true,
            });
        return list.ToArray();
    }

    private static List<Piece.Requirement> Parse(ObjectDB odb, string raw, string what)
    {
        var list = new List<Piece.Requirement>();
        // Example: "Wood:10, Resin:4" gives two requirements. "Wood:10:2", "Wood:0" and "Wood:x"
        // are each rejected with a warning, and unknown items are skipped.
        foreach (var entry in (raw ?? string.Empty).Split(
                     new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var pair = entry.Trim().Split(':');
            if (pair.Length != 2 || !int.TryParse(pair[1].Trim(), out var amount) || amount <= 0)
            {
                ArcadeDrawersPlugin.Log.LogWarning(
                    $"{what}: invalid requirement '{entry}'. Expected format Prefab:Amount.");
                continue;
            }
            var item = odb.GetItemPrefab(pair[0].Trim())?.GetComponent<ItemDrop>();
            if (item == null)
            {
                ArcadeDrawersPlugin.Log.LogWarning(
                    $"{what}: item '{pair[0].Trim()}' not found in ObjectDB, skipped.");
                continue;
            }
            list.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_recover = true });
        }
        return list;
    }

    private static void RegisterInScene(ZNetScene scene, GameObject prefab, string? legacyName = null)
    {
        // Rebuild: drop prefabs previously registered under the same name so
        // lookups always resolve to the current generation.
        scene.m_prefabs.RemoveAll(p => p == null || (p != prefab && p.name == prefab.name));
        if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);

        var named = NamedPrefabsField?.GetValue(scene) as Dictionary<int, GameObject>;
        if (named is null)
            ArcadeDrawersPlugin.Log.LogError(
                $"Cannot access ZNetScene.m_namedPrefabs: '{prefab.name}' will not be buildable.");
        else
        {
            // The indexer overwrites earlier entries, so both the current name and the legacy
            // alias point at this generation's prefab.
            named[prefab.name.GetStableHashCode()] = prefab;
            if (!string.IsNullOrEmpty(legacyName))
                named[legacyName!.GetStableHashCode()] = prefab;
        }
    }
}
