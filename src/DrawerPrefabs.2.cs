using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArcadeDrawers.Visuals;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Build-time creation of the network prefabs.
    ///
    /// Each piece is a clone of a vanilla chest that keeps only its ZNetView,
    /// Piece and WearNTear. Every other MonoBehaviour, every child and every
    /// collider of the source is dropped, and a plain visual hierarchy is built
    /// under one "model" child.
    /// </summary>
    internal static class DrawerPrefabs
    {
        /// <summary>Short internal id of the Drawer Ledger.</summary>
        internal const string LedgerPrefabName = "arcade_drawer_ledger";

        /// <summary>Former internal id of the ledger.</summary>
        internal const string LegacyLedgerPrefabName = "velsavik_drawer_ledger";

        /// <summary>Source chest used when the configured one is missing or incompatible.</summary>
        private const string FallbackSource = "piece_chest_wood";

        /// <summary>
        /// Read by reflection because the field is private; when it is missing the prefabs stay in
        /// m_prefabs but cannot be resolved by name hash.
        /// </summary>
        private static readonly System.Reflection.FieldInfo NamedPrefabsField =
            typeof(ZNetScene).GetField(
                "m_namedPrefabs",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// Filled only with drawers that built and registered; a failed kind is simply absent, so
        /// later loops never see a null prefab here.
        /// </summary>
        private static readonly List<(DrawerKind Kind, GameObject Prefab)> Drawers = new();

        private static GameObject _ledger;
        private static GameObject _holder;
        private static ZNetScene _scene;

        /// <summary>
        /// Builds every drawer and the ledger and registers them in the scene.
        /// </summary>
        internal static void Build(ZNetScene scene)
        {
            // Kept so FindStation can resolve crafting stations later, when TryFinalize runs
            // without a scene argument.
            _scene = scene;
            Drawers.Clear();
            _ledger = null;

            // Build may run again on a new scene, so everything from the previous run is released
            // before cloning anew.
            ModelKit.ReleaseCreated();

            // Destroying the old holder also destroys the previous clones, which are its children.
            if (_holder != null) UnityEngine.Object.Destroy(_holder);
            _holder = new GameObject("ArcadeDrawers_Holder");
            // The holder is inactive so the clones under it never run Awake or Start as live
            // objects and never spawn into the world.
            _holder.SetActive(false);
            // The prefabs must survive scene loads because ZNetScene keeps referring to them.
            UnityEngine.Object.DontDestroyOnLoad(_holder);

            foreach (DrawerKind kind in DrawerKind.All())
            {
                // Each kind is built in its own try so one failing kind does not stop the others
                // or the ledger.
                try
                {
                    GameObject go = BuildDrawer(scene, kind);
                    if (go != null)
                    {
                        // Registered under its legacy name too, so pieces saved under that name
                        // still load.
                        RegisterInScene(scene, go, kind.LegacyPrefabName);
                        Drawers.Add((kind, go));
                    }
                }
                catch (Exception ex)
                {
                    ArcadeDrawersPlugin.Log.LogError(
                        $"Building the {kind.Name} failed: {ex}");
                }
            }

            try
            {
                _ledger = BuildLedger(scene);
                if (_ledger != null)
                {
                    RegisterInScene(scene, _ledger, LegacyLedgerPrefabName);
                }
            }
            catch (Exception ex)
            {
                ArcadeDrawersPlugin.Log.LogError($"Building the Drawer Ledger failed: {ex}");
            }

            ArcadeDrawersPlugin.Log.LogInfo(
                $"{Drawers.Count} drawers and {(_ledger != null ? "the" : "no")} ledger created.");

            // ObjectDB may already be filled when the scene is built; otherwise a later call
            // finishes the work.
            TryFinalize();
        }

        /// <summary>Chest used as the visual base: the configured one if compatible.</summary>
        private static GameObject Source(ZNetScene scene, string configured)
        {
            GameObject go = scene.GetPrefab(configured);
            // A source lacking Piece or WearNTear cannot serve, since StrippedClone keeps and
            // edits exactly those.
            if (go == null || go.GetComponent<Piece>() == null || go.GetComponent<WearNTear>() == null)
            {
                go = scene.GetPrefab(FallbackSource);
            }
            // Null only when neither the configured chest nor the fallback is usable; callers skip
            // the piece then.
            return go != null && go.GetComponent<Piece>() != null && go.GetComponent<WearNTear>() != null
                ? go
                : null;
        }

        /// <summary>
        /// Clones the source under _holder (inactive) and strips it down. Returns
        /// the clone and, through model, its empty "model" child.
        /// </summary>
        private static GameObject StrippedClone(
            GameObject source,
            string name,
            float health,
            WearNTear.MaterialType material,
            out Transform model)
        {
            // Parented under the inactive holder so the clone stays inactive from the start.
            GameObject clone = UnityEngine.Object.Instantiate(source, _holder.transform, false);
            clone.name = name;
            Transform root = clone.transform;

            foreach (MonoBehaviour behaviour in clone.GetComponents<MonoBehaviour>())
            {
                // These three are kept; any other behaviour from the chest would act on a model
                // that no longer exists.
                if (behaviour is ZNetView || behaviour is Piece || behaviour is WearNTear) continue;
                UnityEngine.Object.DestroyImmediate(behaviour);
            }
            // Iterates backwards because DestroyImmediate removes the child at once and shifts
            // later indices.
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(root.GetChild(i).gameObject);
            }
            foreach (Collider col in clone.GetComponents<Collider>())
            {
                UnityEngine.Object.DestroyImmediate(col);
            }

            WearNTear wear = clone.GetComponent<WearNTear>();
            // These point at renderers of the removed children, so they are cleared to keep
            // WearNTear off destroyed objects.
            wear.m_new = null;
            wear.m_worn = null;
            wear.m_broken = null;
            wear.m_wet = null;
            wear.m_snow = null;
            wear.m_snowWorn = null;
            wear.m_snowBroken = null;
            wear.m_fragmentRoots = null;
            wear.m_nonSolidRenderers?.Clear();
            wear.m_health = health;
            wear.m_materialType = material;

            Piece piece = clone.GetComponent<Piece>();
            piece.m_enabled = true;
            piece.m_category = Piece.PieceCategory.Furniture;
            piece.m_comfort = 0;
            piece.m_comfortGroup = Piece.ComfortGroup.None;

            // Everything visual goes under this child so ApplySize can rescale it without touching
            // the root.
            model = new GameObject("model") { layer = clone.layer }.transform;
            model.SetParent(root, false);

            return clone;
        }

        private static GameObject BuildDrawer(ZNetScene scene, DrawerKind kind)
        {
            GameObject source = Source(scene, kind.Tier.SourcePrefab);
            if (source == null)
            {
                ArcadeDrawersPlugin.Log.LogError(
                    $"No vanilla chest to build the {kind.Name} from.");
                return null;
            }

            GameObject go = StrippedClone(
                source, kind.PrefabName, kind.Tier.Health, kind.Tier.Material,
                out Transform model);
            // Lets other pieces rest on the drawer, since it carries snap points on every corner.
            go.GetComponent<WearNTear>().m_supports = true;

            // The configured size scales the model child.
            float size = ModConfig.DrawerSize.Value;
            model.localScale = Vector3.one * size;

            List<DrawerModel.Cell> cells = DrawerModel.Build(scene, model, kind.Tier, kind.Layout);

            // One collider for the whole front and one per compartment.
            ModelKit.AddBoxCollider(model,
                new Vector3(0f, 0.5f, -0.01f),
                new Vector3(1f, 1f, 0.46f),
                Quaternion.identity);

            // Slot index equals the cell's position in cells, which is also the index into
            // m_faces.
            for (int slot = 0; slot < cells.Count; slot++)
            {
                GameObject comp = new GameObject($"compartment{slot}") { layer = go.layer };
                comp.transform.SetParent(model, false);
                // z 0.235 sits just ahead of the front box collider, which reaches z 0.22, so the
                // compartment colliders receive the hover and interaction.
                comp.transform.localPosition = new Vector3(
                    cells[slot].Center.x, cells[slot].Center.y, 0.235f);
                comp.AddComponent<BoxCollider>().size = new Vector3(
                    cells[slot].Size.x, cells[slot].Size.y, 0.03f);
                comp.AddComponent<DrawerSlot>().m_slot = slot;
            }

            // Snap points on the eight corners of the box.
            AddSnapPoints(go.transform, size);

            Piece piece = go.GetComponent<Piece>();
            piece.m_name = kind.Name;
            piece.m_description = kind.Layout.Slots == 1
                ? Loc.T("DrawerDescSingle")
                : Loc.T("DrawerDescMulti", kind.Layout.Slots);

            Drawer drawer = go.AddComponent<Drawer>();
            drawer.m_tier = kind.Tier.Number;
            drawer.m_layout = kind.Layout.Index;
            drawer.m_faces = cells.Select(c => c.Face).ToArray();
            // Uses the first cell only, so all cells of a layout are assumed to share a size; an
            // empty cells list would throw here.
            drawer.m_cellSize = cells[0].Size;
            drawer.m_scale = size;

            return go;
        }

        private static GameObject BuildLedger(ZNetScene scene)
        {
            GameObject source = Source(scene, FallbackSource);
            if (source == null) return null;

            GameObject go = StrippedClone(
                source, LedgerPrefabName, 800f, WearNTear.MaterialType.Stone, out Transform model);
            LedgerModel.Build(scene, model);

            ModelKit.AddBoxCollider(model,
                LedgerModel.ColliderCenter, LedgerModel.ColliderSize, Quaternion.identity);

            Piece piece = go.GetComponent<Piece>();
            piece.m_name = Loc.T("LedgerName");
            piece.m_description = Loc.T("LedgerDesc");
            go.AddComponent<Ledger>();

            return go;
        }

        /// <summary>
        /// Eight snap points, one on each corner of the scaled box.
        /// </summary>
        private static void AddSnapPoints(Transform root, float scale)
        {
            // Unscaled box is 1 wide, 1 tall and 0.5 deep; at scale 2 the corners sit at x ±1, z
            // ±0.5, y 0 and 2.
            float hw = 0.5f * scale;   // half width
            float hd = 0.25f * scale;  // half depth
            float[] heights = { 0f, 1f * scale };
            foreach (float y in heights)
            {
                foreach (float x in new[] { -hw, hw })
                {
                    foreach (float z in new[] { -hd, hd })
                    {
                        GameObject sp = new GameObject("_snappoint") { layer = root.gameObject.layer };
                        sp.tag = "snappoint";
                        sp.transform.SetParent(root, false);
                        sp.transform.localPosition = new Vector3(x, y, z);
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // Finalization (build menu, requirements, crafting stations, icons).
        // ------------------------------------------------------------------

        /// <summary>
        /// Attempts to finish everything that needs ObjectDB: the Hammer's build
        /// menu entries, the requirements and crafting stations of the ledger and
        /// the drawers. Does nothing until ObjectDB holds items.
        /// </summary>
        internal static void TryFinalize()
        {
            // Nothing built, nothing to place in the menu.
            if (Drawers.Count == 0 && _ledger == null) return;

            ObjectDB odb = ObjectDB.instance;
            // An empty ObjectDB cannot resolve items yet; returning lets a later call retry.
            if (odb == null || odb.m_items.Count == 0) return;

            GameObject hammer = odb.GetItemPrefab("Hammer");
            PieceTable table = hammer != null
                ? hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces
                : null;
            if (table == null) return;

            var ours = new HashSet<string>(
                Drawers.Select(d => ((UnityEngine.Object)d.Prefab).name));
            ours.Add(LedgerPrefabName);
            ours.Add(LegacyLedgerPrefabName);
            // Removes earlier entries of our pieces first, so repeated calls never leave
            // duplicates in the Hammer menu.
            table.m_pieces.RemoveAll(p => p == null || ours.Contains(((UnityEngine.Object)p).name));

            Piece.PieceCategory category = BuildCategory.Get();
            foreach (GameObject go in Drawers.Select(d => d.Prefab)
                .Concat(new[] { _ledger })
                .Where(p => p != null))
            {
                go.GetComponent<Piece>().m_category = category;
            }

            // Right after the chests of the Hammer; otherwise at its end.
            int at = new[] { "piece_chest_blackmetal", "piece_chest", FallbackSource }
                .Select(name => table.m_pieces.FindIndex(p => ((UnityEngine.Object)p).name == name))
                .DefaultIfEmpty(-1)
                .Max();
            // Example: if "piece_chest" is at index 12 and is the highest found, insertion starts
            // at 13; if no chest is found, pieces are appended.
            at = at >= 0 ? at + 1 : table.m_pieces.Count;

            if (_ledger != null)
            {
                Piece piece = _ledger.GetComponent<Piece>();
                piece.m_resources = ParseRequirements(
                    odb, ModConfig.LedgerRequirements.Value,
                    "Wood:10,LeatherScraps:4,Resin:4", "Drawer Ledger");
                piece.m_craftingStation = FindStation(
                    ModConfig.LedgerStation.Value, "Drawer Ledger");
                // at advances so the ledger and drawers keep their order one after another.
                table.m_pieces.Insert(at++, _ledger);
            }

            foreach ((DrawerKind kind, GameObject go) in Drawers)
            {
                TierConfig tier = ModConfig.Tier(kind.Tier);
                Piece piece = go.GetComponent<Piece>();

                // Single-compartment drawers use the configured requirements,
                // the others the tier's defaults for their layout.
                bool master = kind.Layout == LayoutDef.Single;
                // The tier's default cost for this layout, also used as the fallback when the
                // configured text gives nothing.
                string wood = kind.Tier.Requirements[kind.Layout.Index];
                piece.m_resources = ParseRequirements(
                    odb, master ? tier.Requirements.Value : wood, wood, kind.Name);
                piece.m_craftingStation = FindStation(tier.Station.Value, kind.Name);

                // Only single-compartment drawers of enabled tiers go on the Hammer.
                if (master && tier.Enabled.Value) table.m_pieces.Insert(at++, go);
            }
        }

        /// <summary>
        /// Reapplies the drawer size to every drawer prefab and every loaded drawer.
        /// </summary>
        internal static void ApplySize()
        {
            float size = ModConfig.DrawerSize.Value;
            foreach ((DrawerKind _, GameObject go) in Drawers)
            {
                if (go != null) Drawer.Resize(go, size);
            }
            // Copied to a list so resizing cannot change Drawer.All while it is being enumerated.
            foreach (Drawer drawer in Drawer.All.Where(d => d != null).ToList())
            {
                Drawer.Resize(drawer.gameObject, size);
            }
        }

        /// <summary>
        /// Renders the icon of every drawer and of the ledger into m_icon, when
        /// one could be rendered.
        /// </summary>
        internal static void RenderIcons()
        {
            foreach (GameObject prefab in Drawers.Select(d => d.Prefab)
                .Concat(new[] { _ledger })
                .Where(p => p != null))
            {
                Sprite icon = IconRenderer.Render(prefab);
                if (icon != null) prefab.GetComponent<Piece>().m_icon = icon;
            }
        }

        /// <summary>
        /// Resolves a crafting station prefab name. Empty or not found means none.
        /// </summary>
        private static CraftingStation FindStation(string name, string what)
        {
            // Blank means no station is required, which is not reported as an error.
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0) return null;

            var station = _scene != null
                ? _scene.GetPrefab(name)?.GetComponent<CraftingStation>()
                : null;
            if (station == null)
            {
                ArcadeDrawersPlugin.Log.LogWarning(
                    $"{what}: crafting station '{name}' not found, none required.");
            }
            return station;
        }

        /// <summary>
        /// Parses "Item:Amount,Item:Amount" resolving each prefab from the ObjectDB.
        /// Invalid entries are skipped; when none is valid the fallback is used,
        /// and failing that 10 Wood.
        /// </summary>
        private static Piece.Requirement[] ParseRequirements(
            ObjectDB odb, string raw, string fallback, string what)
        {
            var list = Parse(odb, raw, what);
            // The fallback is parsed only when it differs from raw, so the same text is never
            // tried twice.
            if (list.Count == 0 && raw != fallback)
            {
                ArcadeDrawersPlugin.Log.LogWarning(
                    $"{what}: no valid requirements, using the default cost.");
                list = Parse(odb, fallback, what);
            }
            if (list.Count == 0)
            {
                list.Add(new Piece.Requirement
                {
                    m_resItem = odb.GetItemPrefab("Wood").GetComponent<ItemDrop>(),
                    m_amount = 10,
                    m_recover = true
                });
            }
            return list.ToArray();
        }

        private static List<Piece.Requirement> Parse(ObjectDB odb, string raw, string what)
        {
            var list = new List<Piece.Requirement>();
            foreach (string entry in (raw ?? string.Empty).Split(
                         new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Example: " Wood : 10" splits to "Wood" and "10", both trimmed; "Wood:10:2" has
                // three parts and is rejected.
                string[] kv = entry.Trim().Split(':');
                if (kv.Length != 2 || !int.TryParse(kv[1].Trim(), out int amount) || amount <= 0)
                {
                    ArcadeDrawersPlugin.Log.LogWarning(
                        $"{what}: invalid requirement '{entry}'. Expected format Prefab:Amount.");
                    continue;
                }

                ItemDrop drop = odb.GetItemPrefab(kv[0].Trim())?.GetComponent<ItemDrop>();
                if (drop == null)
                {
                    ArcadeDrawersPlugin.Log.LogWarning(
                        $"{what}: item '{kv[0].Trim()}' not found in ObjectDB, skipped.");
                    continue;
                }
                list.Add(new Piece.Requirement { m_resItem = drop, m_amount = amount, m_recover = true });
            }
            return list;
        }

        /// <summary>
        /// Adds the prefab to ZNetScene.m_prefabs and to the name-hash lookup,
        /// also under its legacy name when one is given.
        /// </summary>
        private static void RegisterInScene(ZNetScene scene, GameObject prefab,
            string legacyName = null)
        {
            // Drops other prefabs of the same name and null entries, so a rebuild replaces the old
            // clone rather than adding beside it.
            scene.m_prefabs.RemoveAll(p => p == null || (p != prefab && ((UnityEngine.Object)p).name == ((UnityEngine.Object)prefab).name));
            if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);

            if (NamedPrefabsField?.GetValue(scene) is Dictionary<int, GameObject> named)
            {
                // Overwrites any prior entry for this hash, so the newest clone always wins.
                named[((UnityEngine.Object)prefab).name.GetStableHashCode()] = prefab;

                // Pieces built under the old name still resolve.
                if (!string.IsNullOrEmpty(legacyName))
                {
                    named[legacyName.GetStableHashCode()] = prefab;
                }
            }
            else
            {
                ArcadeDrawersPlugin.Log.LogError(
                    $"Cannot access ZNetScene.m_namedPrefabs: '{((UnityEngine.Object)prefab).name}' will not be buildable.");
            }
        }
    }
}
