/*
 * Tests the ledger piece and its panel. This covers counting drawers in range, opening beside the
 * inventory, item tiles, search, withdrawing and storing, the auto-feed window and kiln wood
 * toggles, closing rules, dragging, scrolling and input capture. Tests act through the panel's own
 * buttons, input fields and handlers, which they find by object name. When stock changes outside
 * the panel, they wait past its refresh before checking. Dispose releases pressed buttons so
 * ZInput state does not reach the next test.
 */
using System.Collections.Generic;
using System.Linq;
using ArcadeDrawers.Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ArcadeDrawers.Tests
{
    // Jobs 18-25: the ledger piece and its panel, driven through the panel's own UI objects.
    public class LedgerTests : WorldTest
    {
        // Past the panel's half-second refresh, so changes made elsewhere show.
        private static void Wait() => StandIn.Step(0.6f);

        /// <summary>
        /// Searches inactive children too and takes the first with the given name; First throws if
        /// none matches.
        /// </summary>
        private static T Named<T>(Component root, string name) where T : Component =>
            root.GetComponentsInChildren<T>(true).First(c => c.name == name);

        private static void Click(Component root, string name) => Named<Button>(root, name).onClick.Invoke();

        private static string Text(Component root, string name) => Named<TMP_Text>(root, name).text;

        /// <summary>
        /// Without the include-inactive flag, only active tiles are returned.
        /// </summary>
        private static InventoryElement[] Tiles(LedgerPanel panel) => panel.GetComponentsInChildren<InventoryElement>();

        /// <summary>
        /// Each tile as its tooltip topic (the shared name) followed by its amount text.
        /// </summary>
        private static string[] Shown(LedgerPanel panel) =>
            Tiles(panel).Select(t => t.m_tooltip.m_topic + " " + t.m_amount.text).ToArray();

        /// <summary>
        /// Builds the shared name from the prefab name, which holds for the items these tests use.
        /// </summary>
        private static int Carried(string prefab) => Player.GetInventory().CountItems("$item_" + prefab.ToLowerInvariant());

        public override void Dispose()
        {
            ZInput.ReleaseAllButtons();
            base.Dispose();
        }

        [Fact]
        public void HoverCountsDrawersInRange_AndUseOpensThePanelWithTheInventory()
        {
            var ledger = PlaceLedger();
            PlaceDrawer();
            PlaceDrawer("arcade_drawer_wood_x2", 1f);
            // The third drawer, 30 m away, is outside the 25 m range, so the hover counts 2.
            World.Place("arcade_drawer_wood_x1", new Vector3(30f, 0f, 0f));

            Assert.Contains("2 drawers within 25 m", ledger.GetHoverText());
            Assert.False(LedgerPanel.IsOpen);
            // Interact opens the panel together with the player inventory, with no container open.
            Assert.True(ledger.Interact(Player, false, false));
            Assert.True(LedgerPanel.IsOpen);
            Assert.True(InventoryGui.IsVisible());
            Assert.False(InventoryGui.instance.IsContainerOpen());
        }

        [Fact]
        public void Open_InsideAForeignWard_ShowsNothing()
        {
            // While this ward stands, a hold interaction is refused and a plain one is handled but
            // opens nothing. Once the ward is destroyed, the panel opens.
            var ward = new GameObject("ward").AddComponent<PrivateArea>();
            var ledger = PlaceLedger();

            Assert.False(ledger.Interact(Player, true, false));
            Assert.True(ledger.Interact(Player, false, false));
            Assert.False(LedgerPanel.IsOpen);
            Object.Destroy(ward.gameObject);
            Assert.True(ledger.Interact(Player, false, false));
            Assert.True(LedgerPanel.IsOpen);
        }

        [Fact]
        public void Browse_ListsOneTilePerItemByName_WithStatus_SearchAndEmptyTexts()
        {
            var panel = OpenLedger();
            // The empty text tells apart three cases: no drawers, empty drawers, and no search
            // match.
            Assert.Equal("No drawers within 25 m", Text(panel, "empty"));

            var a = PlaceDrawer("arcade_drawer_wood_x2");
            var b = PlaceDrawer("arcade_drawer_wood_x2", 1f);
            Wait();
            Assert.Equal("The drawers are empty", Text(panel, "empty"));
            Assert.Empty(Tiles(panel));

            Fill(a, 0, "Wood", 30);
            Fill(a, 1, "Wood", 20);
            Fill(b, 0, "Coal", 5);
            Wait();
            // Tiles group by item across compartments: 30 + 20 Wood is one tile of 50, and Coal
            // sorts first. The status line shows 2 drawers, 55 items and one free compartment of
            // the four.
            Assert.Equal(new[] { "$item_coal 5", "$item_wood 50" }, Shown(panel));
            Assert.StartsWith("Drawers: <b>2</b>   •   Items: <b>55</b>   •   Free slots: <b>1</b>", Text(panel, "status"));
            Assert.Equal("", Text(panel, "empty"));

            var search = panel.GetComponentInChildren<TMP_InputField>();
            // Search ignores case: "WOO" keeps only Wood, and "iron" clears the tiles and sets the
            // empty text.
            search.text = "WOO";
            World.Step();
            Assert.Equal(new[] { "$item_wood 50" }, Shown(panel));
            search.text = "iron";
            World.Step();
            Assert.Empty(Tiles(panel));
            Assert.Equal("Nothing matches the search", Text(panel, "empty"));
        }

        [Fact]
        public void Withdraw_ClickTakesAStack_RightClickOne_ShiftFillsTheInventory()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 200);
            // With three free slots, a click takes one stack of 50.
            FillInventory(3);
            var tile = Tiles(OpenLedger()).Single();

            tile.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(50, Carried("Wood"));
            // A right click goes through the UIInputHandler callback and takes one item.
            tile.GetComponent<UIInputHandler>().m_onRightClick(tile.GetComponent<UIInputHandler>());
            Assert.Equal(51, Carried("Wood"));
            // Shift plus click fills the three slots: 51 → 150, leaving 200 - 150 = 50 in the
            // drawer.
            StandIn.HoldKey(KeyCode.LeftShift);
            tile.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(150, Carried("Wood"));
            Assert.Equal(50, drawer.GetCount(0));
        }

        [Fact]
        public void Withdraw_IsCappedByInventoryRoom_AndAFullInventoryTakesNothing()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 100);
            // One free slot is taken by a carried 40. The click is capped at the 10 that fit (100
            // → 90), and the next click finds a full inventory and moves nothing.
            FillInventory(1);
            Give("Wood", 40);
            var button = Tiles(OpenLedger()).Single().GetComponent<Button>();

            button.onClick.Invoke();
            Assert.Equal(50, Carried("Wood"));
            Assert.Equal(90, drawer.GetCount(0));
            button.onClick.Invoke();
            Assert.Equal(90, drawer.GetCount(0));
            Assert.Equal("Inventory full", Player.Messages.Last());
        }

        [Fact]
        public void StoreAll_StoresWhatDrawersHold_SkippingTheHotbarWhileSet()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 10);
            Give("Wood", 50);
            // The 50 sits in the hotbar and the 20 in row 1. With the skip set, only the 20 go (10
            // → 30); with it off, the hotbar 50 follow (80).
            Give("Wood", 20).m_gridPos = new Vector2i(0, 1);
            var panel = OpenLedger();

            Click(panel, "store_all");
            Assert.Equal(30, drawer.GetCount(0));
            Assert.Equal(50, Carried("Wood"));
            Assert.Equal("Stored 20 items", Player.Messages.Last());

            ModConfig.StoreAllSkipsHotbar.Value = false;
            Click(panel, "store_all");
            Assert.Equal(80, drawer.GetCount(0));
            Assert.Equal(0, Carried("Wood"));
        }

        [Fact]
        public void StoreAll_NeverOpensAFreeCompartment()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "Wood", 10);
            // No compartment holds Coal, and store all never adopts the free one, so the Coal
            // stays carried.
            Give("Coal", 5).m_gridPos = new Vector2i(0, 1);

            Click(OpenLedger(), "store_all");
            Assert.True(drawer.IsFree(1));
            Assert.Equal(5, Carried("Coal"));
            Assert.Equal("No drawer holds items from your inventory", Player.Messages.Last());
        }

        [Fact]
        public void MoveClick_WithThePanelOpen_StoresTheStackIntoAFreeCompartment()
        {
            var drawer = PlaceDrawer();
            var gui = InventoryGui.instance;
            var coal = Give("Coal", 7);
            // Without the ledger open, a move-click in the inventory does not touch the drawer.
            gui.Show(null);
            gui.OnSelectedItem(gui.m_playerGrid, coal, coal.m_gridPos, InventoryGrid.Modifier.Move);
            Assert.True(drawer.IsFree(0));

            OpenLedger();
            // With the panel open, the same move-click stores all 7 Coal into the free
            // compartment.
            gui.OnSelectedItem(gui.m_playerGrid, coal, coal.m_gridPos, InventoryGrid.Modifier.Move);
            Assert.Equal("Coal", drawer.GetItem(0));
            Assert.Equal(7, drawer.GetCount(0));
            Assert.Equal(0, Carried("Coal"));
        }

        [Fact]
        public void AutoFeedWindow_EachRowFlipsItsSetting_AndItsLookFollows()
        {
            var panel = OpenLedger();
            Click(panel, "autofeed_btn");
            var modal = Named<Image>(panel, "autofeed_modal");
            Assert.True(modal.gameObject.activeSelf);

            var rows = modal.GetComponentsInChildren<Button>().Where(b => b.name == "toggle_btn").ToArray();
            // The rows are expected in this order, one per setting.
            var settings = new[] { ModConfig.AutoFeedSmelters, ModConfig.AutoFeedWood, ModConfig.AutoFeedOre, ModConfig.AutoFeedCoal };
            Assert.Equal(settings.Length, rows.Length);
            for (int i = 0; i < rows.Length; i++)
            {
                bool was = settings[i].Value;
                rows[i].onClick.Invoke();
                Assert.Equal(!was, settings[i].Value);
                // Each row's label follows its new value.
                Assert.Equal(was ? "[ DISABLED ]" : "[ ENABLED ]", rows[i].GetComponentInChildren<TMP_Text>().text);
            }
            // The toggles are written through to the config file.
            Assert.Contains("FeedWood = true", System.IO.File.ReadAllText(ConfigFile));

            Click(modal, "close_btn");
            Assert.False(modal.gameObject.activeSelf);
        }

        [Fact]
        public void KilnWoods_EachButtonTogglesItsWood_AndItsBadgeAndTooltipFollow()
        {
            var panel = OpenLedger();
            Click(panel, "autofeed_btn");

            foreach (var wood in new[] { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood" })
            {
                // Each click flips the wood's kiln protection. The badge shows ✕ while protected,
                // and the tooltip ends with the matching state.
                bool was = ModConfig.IsWoodKilnBlacklisted(wood);
                var button = Named<Button>(panel, "wood_" + wood);
                button.onClick.Invoke();
                Assert.Equal(!was, ModConfig.IsWoodKilnBlacklisted(wood));
                Assert.Equal(was ? "✓" : "✕", Text(button, "txt"));
                Assert.EndsWith(was ? "ALLOWED to burn into coal" : "PROTECTED (kilns will never burn this)",
                    button.GetComponent<UITooltip>().m_text);
            }
            // After all six flips, the stored comma-separated list is just Wood.
            Assert.Equal(new[] { "Wood" }, ModConfig.AutoFeedKilnWoodBlacklist.Value.Split(','));
        }

        [Fact]
        public void KilnWoods_BlackwoodAndAshwoodGoTogether()
        {
            // The Blackwood button also covers Ashwood: one click removes both from the list, and
            // the next puts both back.
            ModConfig.AutoFeedKilnWoodBlacklist.Value = "Wood,Ashwood";
            var panel = OpenLedger();
            Click(panel, "autofeed_btn");

            Click(panel, "wood_Blackwood");
            Assert.Equal("Wood", ModConfig.AutoFeedKilnWoodBlacklist.Value);
            Click(panel, "wood_Blackwood");
            Assert.True(ModConfig.IsWoodKilnBlacklisted("Blackwood"));
            Assert.True(ModConfig.IsWoodKilnBlacklisted("Ashwood"));
        }

        [Fact]
        public void Stock_GroupsByItemAndData()
        {
            var a = PlaceDrawer("arcade_drawer_wood_x2");
            var b = PlaceDrawer("arcade_drawer_wood_x2", 1f);
            Fill(a, 0, "Wood", 10);
            // Wood with custom data stays separate. The plain 10 + 7 make one tile of 17 from two
            // drawers, and the marked 5 make their own tile from one drawer.
            var signed = Give("Wood", 5);
            signed.m_customData = new Dictionary<string, string> { ["crafter"] = "Astrid" };
            Assert.True(Slot(a, 1).UseItem(Player, signed));
            Fill(b, 0, "Wood", 7);
            Fill(b, 1, "Coal", 3);

            var panel = OpenLedger();
            var tiles = Tiles(panel);
            Assert.Equal(new[] { "$item_coal 3", "$item_wood 17", "$item_wood 5" }, Shown(panel).OrderBy(s => s));
            // Tooltips use the plural for more than one drawer and the singular for one.
            Assert.Contains(" in 2 drawers", tiles.Single(t => t.m_amount.text == "17").m_tooltip.m_text);
            Assert.Contains(" in 1 drawer\n", tiles.Single(t => t.m_amount.text == "5").m_tooltip.m_text);
        }

        [Fact]
        public void Search_MatchesTheLocalOrThePrefabName()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "RoundLog", 4);
            Fill(drawer, 1, "FineWood", 6);
            var panel = OpenLedger();
            var search = panel.GetComponentInChildren<TMP_InputField>();

            // A search matches the localized name or the prefab name, and leading and trailing
            // spaces are ignored.
            search.text = "core w";
            World.Step();
            Assert.Equal(new[] { "$item_roundlog 4" }, Shown(panel));
            search.text = "roundlog";
            World.Step();
            Assert.Equal(new[] { "$item_roundlog 4" }, Shown(panel));
            search.text = " fine wood ";
            World.Step();
            Assert.Equal(new[] { "$item_finewood 6" }, Shown(panel));
        }

        [Fact]
        public void Panel_ClosesWhenLedgerGoesInventoryHidesContainerOpensOrPlayerWalksAway()
        {
            var ledger = PlaceLedger();
            OpenLedger(ledger);
            // Hiding the inventory closes the panel.
            InventoryGui.instance.Hide();
            Assert.False(LedgerPanel.IsOpen);

            OpenLedger(ledger);
            // Opening a chest closes it.
            InventoryGui.instance.Show(World.Place("piece_chest_wood", new Vector3(3f, 0f, 0f)).GetComponent<Container>());
            Assert.False(LedgerPanel.IsOpen);

            InventoryGui.instance.Hide();
            OpenLedger(ledger);
            // Moving the player to 6.5 m away closes it on the next step.
            Player.transform.position = new Vector3(0f, 0f, 6.5f);
            World.Step();
            Assert.False(LedgerPanel.IsOpen);

            Player.transform.position = Vector3.zero;
            OpenLedger(ledger);
            // Destroying the ledger closes it on the next step.
            Object.Destroy(ledger.gameObject);
            World.Step();
            Assert.False(LedgerPanel.IsOpen);
        }

        [Fact]
        public void Panel_HeaderDragsIt_AndTheWheelScrollsItUnderThePointer()
        {
            var panel = OpenLedger();
            var rect = (RectTransform)panel.transform;
            var start = rect.anchoredPosition;
            var dragger = Named<PanelDragger>(panel, "header_bar");
            // Dragging the header by (30, -20) moves the anchored position by the same amount.
            var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(100f, 100f) };
            dragger.OnBeginDrag(pointer);
            pointer.position = new Vector2(130f, 80f);
            dragger.OnDrag(pointer);
            Assert.Equal(start + new Vector2(30f, -20f), rect.anchoredPosition);

            var scroll = panel.GetComponentInChildren<ScrollRect>();
            // With the wheel turned down, the first pointer position leaves the scroll at 1, and
            // the second scrolls it to 0.78.
            StandIn.SetAxis("Mouse ScrollWheel", -1f);
            StandIn.MousePosition = rect.position + new Vector3(-50f, 50f, 0f);
            World.Step();
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
            StandIn.MousePosition = rect.position + new Vector3(50f, -50f, 0f);
            World.Step();
            Assert.Equal(0.78f, scroll.verticalNormalizedPosition, 4);
        }

        [Fact]
        public void Panel_SearchFocus_HidesTheGamesKeysAndButtons_EscapeAside()
        {
            var panel = OpenLedger();
            // While the search field has focus, the game's Use button and the E key read as not
            // pressed.
            panel.GetComponentInChildren<TMP_InputField>().ActivateInputField();
            World.Step();
            ZInput.PressButton("Use");
            StandIn.HoldKey(KeyCode.E);

            Assert.False(ZInput.GetButtonDown("Use"));
            Assert.False(ZInput.GetButton("Use"));
            Assert.False(ZInput.GetKeyDown(KeyCode.E));
            Assert.False(ZInput.GetKey(KeyCode.E));

            // Escape still gets through and closes the panel, after which Use reads as held again.
            StandIn.HoldKey(KeyCode.Escape);
            Assert.True(ZInput.GetKeyDown(KeyCode.Escape));
            World.Step();
            Assert.False(LedgerPanel.IsOpen);
            Assert.True(ZInput.GetButton("Use"));
        }
    }
}
