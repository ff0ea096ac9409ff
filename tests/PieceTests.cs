/*
 * Verifies the pieces the plug-in adds. Scene start-up must create nine drawers, three tiers by
 * three sizes, plus the ledger. Loading the object database must put them in the hammer table with
 * the configured costs, stations and tab. Game start must render their icons, and the size setting
 * must rescale them. LoadObjectDB creates a fresh ObjectDB, so its Awake and the plug-in's hook
 * run again with whatever config the test set beforehand.
 */
using System.Linq;
using ArcadeDrawers.Example;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    // Jobs 6, 7, 8 and 10: the drawer and ledger pieces, their hammer entries, icons and size.
    public class PieceTests : WorldTest
    {
        private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

        private static Piece PieceOf(string name) => Prefab(name).GetComponent<Piece>();

        private static System.Collections.Generic.List<GameObject> HammerTable() =>
            ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;

        private static string Cost(Piece piece) =>
            string.Join(",", piece.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));

        // The game loads its object database again: ObjectDB.Awake, which the plug-in hooks.
        private static void LoadObjectDB() => new GameObject("_ObjectDB").AddComponent<ObjectDB>();

        [Fact]
        public void Job6_SceneAwake_BuildsTheDrawersAndTheLedger()
        {
            // Each tier brings its expected health and material; the iron tier is expected to use
            // the wood material.
            foreach (var tier in new[] { ("wood", 400f, WearNTear.MaterialType.Wood), ("iron", 1000f, WearNTear.MaterialType.Wood),
                         ("marble", 1500f, WearNTear.MaterialType.Stone) })
                foreach (var (suffix, slots) in new[] { ("x1", 1), ("x2", 2), ("x4", 4) })
                {
                    var prefab = Prefab("arcade_drawer_" + tier.Item1 + "_" + suffix);
                    Assert.NotNull(prefab);
                    // The velsavik_ name must resolve to the very same prefab object.
                    Assert.Same(prefab, Prefab("velsavik_drawer_" + tier.Item1 + "_" + suffix));
                    var drawer = prefab.GetComponent<Drawer>();
                    // Tiers are numbered from 1, in the order wood, iron, marble.
                    Assert.Equal(System.Array.IndexOf(new[] { "wood", "iron", "marble" }, tier.Item1) + 1, drawer.m_tier);
                    Assert.Equal(slots, drawer.Slots);
                    Assert.Equal(slots, drawer.m_faces.Length);
                    Assert.All(drawer.m_faces, f => Assert.True(f != null && f.IsChildOf(prefab.transform)));
                    // Slot components must carry indices 0 to slots-1 in child order, for example
                    // 0,1,2,3 for x4.
                    Assert.Equal(Enumerable.Range(0, slots), prefab.GetComponentsInChildren<DrawerSlot>(true).Select(s => s.m_slot));
                    // Eight tagged snap points, which the size test below places at the corners of
                    // the drawer's box.
                    Assert.Equal(8, prefab.GetComponentsInChildren<Transform>(true).Count(t => t.name == "_snappoint" && t.tag == "snappoint"));
                    var wear = prefab.GetComponent<WearNTear>();
                    Assert.Equal((tier.Item2, tier.Item3), (wear.m_health, wear.m_materialType));
                    var meshes = prefab.transform.Find("model").GetComponentsInChildren<MeshFilter>(true);
                    Assert.NotEmpty(meshes);
                    Assert.All(meshes, m => Assert.True(m.sharedMesh.vertices.Length > 0 && m.sharedMesh.triangles.Length > 0));
                }

            var ledger = Prefab("arcade_drawer_ledger");
            Assert.Same(ledger, Prefab("velsavik_drawer_ledger"));
            Assert.NotNull(ledger.GetComponent<Ledger>());
            Assert.Contains(ledger.GetComponentsInChildren<MeshFilter>(true), m => m.sharedMesh.triangles.Length > 0);
            // Nine is three tiers times three sizes.
            Assert.Contains("[Info:ArcadeDrawers] 9 drawers and the ledger created.", ManualLogSource.Lines);
        }

        [Fact]
        public void Job7_ObjectDBAwake_PutsThePiecesAfterTheChests()
        {
            // Removes the plug-in's entries first, so the reload has to insert them again rather
            // than find them already there.
            HammerTable().RemoveAll(p => p.name.StartsWith("arcade_drawer_"));

            LoadObjectDB();

            var names = HammerTable().Select(p => p.name).ToList();
            int chest = names.IndexOf("piece_chest_blackmetal");
            Assert.Equal(new[] { "arcade_drawer_ledger", "arcade_drawer_wood_x1", "arcade_drawer_iron_x1", "arcade_drawer_marble_x1" },
                names.Skip(chest + 1).Take(4));
            // Only the ledger and the x1 drawers are listed, although the x2 and x4 pieces exist
            // and carry costs.
            Assert.Equal(4, names.Count(n => n.StartsWith("arcade_drawer_")));
            Assert.Equal("Wood:10,LeatherScraps:4,Resin:4", Cost(PieceOf("arcade_drawer_ledger")));
            Assert.Equal("FineWood:10,Iron:2", Cost(PieceOf("arcade_drawer_iron_x1")));
            // The x4 of a tier costs more than its x1.
            Assert.Equal("FineWood:14,Iron:4", Cost(PieceOf("arcade_drawer_iron_x4")));
            Assert.Same(Prefab("piece_workbench").GetComponent<CraftingStation>(), PieceOf("arcade_drawer_ledger").m_craftingStation);
            Assert.Same(Prefab("blackforge").GetComponent<CraftingStation>(), PieceOf("arcade_drawer_marble_x1").m_craftingStation);
            // Asking Jotunn for the same tab name returns the category that name maps to, and
            // every drawer entry must carry it.
            var tab = Jotunn.Managers.PieceManager.Instance.AddPieceCategory("Arcade Drawers");
            Assert.NotEqual(Piece.PieceCategory.Furniture, tab);
            Assert.All(HammerTable().Where(p => p.name.StartsWith("arcade_drawer_")),
                p => Assert.Equal(tab, p.GetComponent<Piece>().m_category));
        }

        [Fact]
        public void Job8_GameStart_RendersTheIcons_AndKeepsTheOldOneWhenNothingWasDrawn()
        {
            // A placeholder sprite, so the test can tell whether rendering replaced it.
            var old = PieceOf("arcade_drawer_wood_x1").m_icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            // Replacing the Game object makes its start-up, where the icons are rendered, run
            // again.
            Object.Destroy(Game.instance.gameObject);
            ManualLogSource.Lines.Clear();

            new GameObject("_GameMain").AddComponent<Game>();
            World.Step();

            Assert.Same(old, PieceOf("arcade_drawer_wood_x1").m_icon);
            Assert.Contains("[Warning:ArcadeDrawers] Icon for 'arcade_drawer_wood_x1' came out empty: keeping the previous icon.",
                ManualLogSource.Lines);
            // Ten icons, nine drawers and the ledger, each draw nothing here. Each keeps its old
            // sprite and logs a warning rather than failing.
            Assert.Equal(10, ManualLogSource.Lines.Count(l => l.Contains("came out empty")));
            Assert.DoesNotContain(ManualLogSource.Lines, l => l.Contains("not rendered") || l.StartsWith("[Error"));
        }

        [Fact]
        public void Job10_DrawerSize_ScalesPrefabsAndPlacedDrawers_AndMovesTheSnapPoints()
        {
            var placed = PlaceDrawer("arcade_drawer_iron_x2");

            // The new size must apply at once, both to the prefab and to drawers already placed.
            ModConfig.DrawerSize.Value = 0.8f;

            foreach (var root in new[] { Prefab("arcade_drawer_iron_x2").transform, placed.transform })
            {
                Assert.Equal(Vector3.one * 0.8f, root.Find("model").localScale);
                var snaps = root.Cast<Transform>().Where(t => t.name == "_snappoint").Select(t => t.localPosition).ToList();
                Assert.Equal(8, snaps.Count);
                // At size 0.8 the eight snap points are the corners of a box 0.8 wide, 0.4 deep
                // and 0.8 tall: x is ±0.4, z is ±0.2 and y is 0 or 0.8.
                Assert.All(snaps, p => Assert.True(Mathf.Approximately(Mathf.Abs(p.x), 0.4f) && Mathf.Approximately(Mathf.Abs(p.z), 0.2f)
                    && (p.y == 0f || Mathf.Approximately(p.y, 0.8f))));
            }
            Assert.Equal(0.8f, placed.m_scale);
        }

        [Fact]
        public void Requirements_BadEntriesAreSkipped_AndNothingValidFallsBackToTheDefault()
        {
            // Entries that are blank, name an unknown item, or have a zero or non-numeric amount
            // are skipped. The unknown item and the bad amount are logged.
            ModConfig.Tier(TierDef.Wood).Requirements.Value = "Wood:10:2, Resin:0,Nope:3,,Resin:x, Resin:2";
            // Iron is left with no valid entry and the ledger setting is empty, so both fall back
            // to the default costs checked in the Job7 test.
            ModConfig.Tier(TierDef.Iron).Requirements.Value = "Nope:5";
            ModConfig.LedgerRequirements.Value = "";

            LoadObjectDB();

            Assert.Equal("Resin:2", Cost(PieceOf("arcade_drawer_wood_x1")));
            Assert.Equal("Wood:12", Cost(PieceOf("arcade_drawer_wood_x2")));
            Assert.Equal("FineWood:10,Iron:2", Cost(PieceOf("arcade_drawer_iron_x1")));
            Assert.Equal("Wood:10,LeatherScraps:4,Resin:4", Cost(PieceOf("arcade_drawer_ledger")));
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("item 'Nope' not found"));
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("invalid requirement 'Resin:x'"));
        }

        [Fact]
        public void Station_UnknownOrEmptyMeansNone()
        {
            ModConfig.Tier(TierDef.Iron).Station.Value = "no_such_forge";
            ModConfig.LedgerStation.Value = "";

            LoadObjectDB();

            // An unknown station name and an empty one both mean no station is required; only the
            // unknown name is logged.
            Assert.Null(PieceOf("arcade_drawer_iron_x1").m_craftingStation);
            Assert.Null(PieceOf("arcade_drawer_ledger").m_craftingStation);
            Assert.Contains(ManualLogSource.Lines, l => l.Contains("crafting station 'no_such_forge' not found, none required."));
        }

        [Fact]
        public void DisabledTier_IsNotOffered()
        {
            ModConfig.Tier(TierDef.Iron).Enabled.Value = false;

            LoadObjectDB();

            var names = HammerTable().Select(p => p.name).ToList();
            // A disabled tier disappears from the hammer table while the other tiers stay.
            Assert.DoesNotContain("arcade_drawer_iron_x1", names);
            Assert.Contains("arcade_drawer_wood_x1", names);
            Assert.Contains("arcade_drawer_marble_x1", names);
        }

        [Fact]
        public void HammerTab_NamesAJotunnTab_EmptyMeansFurniture()
        {
            ModConfig.HammerTab.Value = "My Storage";
            LoadObjectDB();
            Assert.Equal(Jotunn.Managers.PieceManager.Instance.AddPieceCategory("My Storage"), PieceOf("arcade_drawer_wood_x1").m_category);

            // Whitespace counts as empty, so the drawers and the ledger go back to the game's
            // Furniture tab.
            ModConfig.HammerTab.Value = "  ";
            LoadObjectDB();
            Assert.Equal(Piece.PieceCategory.Furniture, PieceOf("arcade_drawer_wood_x1").m_category);
            Assert.Equal(Piece.PieceCategory.Furniture, PieceOf("arcade_drawer_ledger").m_category);
        }
    }
}
