/*
 * Tests what a player does at a drawer. This covers the rendered front, hover text, taking,
 * storing and freeing a compartment, changes routed through an owning peer, and what happens to
 * the stock when the drawer is destroyed. Each test places drawers in the test world and fills
 * compartments. It then calls Interact or UseItem on a compartment as the game would, and checks
 * the counts, the inventory and the last message shown. Network tests act as peer 2 by delivering
 * its hello and switching the session id, so Dispose sets the session back to peer 1.
 */
using System.Linq;
using ArcadeDrawers.Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    // Jobs 9 and 11-17: what a player does at a drawer, through the calls the game makes on its compartments.
    public class DrawerTests : WorldTest
    {
        /// <summary>
        /// Shared name of Wood, used for inventory counts and Holds checks.
        /// </summary>
        private const string Wood = "$item_wood";

        private static int Held(string sharedName) => Player.GetInventory().CountItems(sharedName);

        /// <summary>
        /// Messages shown to the player, in order; tests read the newest one.
        /// </summary>
        private static string LastMessage => Player.Messages.Last();

        /// <summary>
        /// Each face holds a "front" child built by the drawer, and its parts are found by name
        /// under it.
        /// </summary>
        private static T FrontPart<T>(Drawer drawer, int slot, string part) where T : Component =>
            drawer.m_faces[slot].Find("front").Find(part).GetComponent<T>();

        private static ZDO Zdo(Drawer drawer) => drawer.GetComponent<ZNetView>().GetZDO();

        // Peer 2 says hello with this version and owns the drawer.
        private static void OwnedByPeerWithTheMod(Drawer drawer)
        {
            // The hello carries this plugin's version, so peer 2 counts as running the mod.
            // SetOwner then makes local actions go to peer 2 as requests.
            ZRoutedRpc.instance.Deliver(2L, "arcade_drawers_hello", ArcadeDrawersPlugin.PluginVersion);
            Zdo(drawer).SetOwner(2L);
        }

        // Tests that play another peer switch the session id; the next test starts as peer 1 again.
        public override void Dispose()
        {
            ZDOMan.SetSessionID(1L);
            base.Dispose();
        }

        [Fact]
        public void Front_ShowsIconShortCountAndBar_AndRebuildsOnASettingChange()
        {
            ModConfig.Tier(TierDef.Wood).Stacks.Value = 500; // 250 stacks, 12500 wood a compartment
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Assert.Same(drawer.transform, drawer.m_faces[0].root);
            // 8 × 1500 + 345 = 12345 Wood in compartment 0.
            for (int i = 0; i < 8; i++) Fill(drawer, 0, "Wood", 1500);
            Fill(drawer, 0, "Wood", 345);
            World.Step();

            var icon = FrontPart<SpriteRenderer>(drawer, 0, "icon");
            Assert.True(icon.enabled);
            Assert.Same(ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>().m_itemData.GetIcon(), icon.sprite);
            // 12345 is shortened to one decimal with a k suffix.
            Assert.Equal("12.3k", FrontPart<TextMeshPro>(drawer, 0, "count").text);
            var bar = FrontPart<SpriteRenderer>(drawer, 0, "bar_fill");
            Assert.True(bar.enabled);
            // The fill bar's width is the back bar's width times 12345 / 12500.
            Assert.Equal(FrontPart<SpriteRenderer>(drawer, 0, "bar_back").transform.localScale.x * 12345f / 12500f,
                bar.transform.localScale.x, 4);
            // The empty second compartment shows no icon.
            Assert.False(FrontPart<SpriteRenderer>(drawer, 1, "icon").enabled);

            // The old front is kept so the test can check it is destroyed and rebuilt when
            // FrontDistance changes.
            var old = drawer.m_faces[0].Find("front");
            ModConfig.FrontDistance.Value = 3f;
            World.Step();
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(old == null);
            // With FrontDistance 3, the icon's local z is 0.03 divided by the drawer's m_scale,
            // and the count text is rebuilt unchanged.
            Assert.Equal(0.03f / drawer.m_scale, FrontPart<SpriteRenderer>(drawer, 0, "icon").transform.localPosition.z, 4);
            Assert.Equal("12.3k", FrontPart<TextMeshPro>(drawer, 0, "count").text);
        }

        [Fact]
        public void Hover_NamesTheDrawer_EmptyOrHeldOverCapacity_WithTheKeyHints()
        {
            var drawer = PlaceDrawer();
            // An empty compartment's hover starts with the drawer name, says Empty and offers to
            // store the hotbar item.
            string empty = Slot(drawer, 0).GetHoverText();
            Assert.StartsWith("Wooden Drawer\n", empty);
            Assert.Contains("Empty", empty);
            Assert.Contains("Store the hotbar item here", empty);

            Fill(drawer, 0, "Wood", 70);
            string held = Slot(drawer, 0).GetHoverText();
            // 70 stored out of 1200 for the default drawer. The take and store key hints appear
            // once something is held, and Empty disappears.
            Assert.Contains("Wood</color>  70 / 1200", held);
            Assert.Contains("[<color=yellow><b>E</b></color>] Take a stack", held);
            Assert.Contains("[<color=yellow><b>Ctrl + E</b></color>] Take one", held);
            Assert.Contains("[<color=yellow><b>Shift + E</b></color>] Store all from the inventory", held);
            Assert.DoesNotContain("Empty", held);
        }

        [Fact]
        public void Take_MovesAStack_OneWithTheKey_WhatFits_NothingWhenTheInventoryIsFull()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 120);

            // A plain press takes one stack of 50 from 120, leaving 70, and reports it.
            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            Assert.Equal(70, drawer.GetCount(0));
            Assert.Equal(50, Held(Wood));
            Assert.Equal("Added Wood x50", LastMessage);

            // Holding Ctrl turns the take into a single item: 70 → 69.
            StandIn.HoldKey(KeyCode.LeftControl);
            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            StandIn.ReleaseKey(KeyCode.LeftControl);
            Assert.Equal(69, drawer.GetCount(0));
            Assert.Equal(51, Held(Wood));

            // The carried Wood is reset to one stack of 30 and every other slot is filled. The
            // take can then only top that stack up to 50, moving 20 (69 → 49).
            Player.GetInventory().RemoveItem(Wood, 51);
            Give("Wood", 30);
            FillInventory();
            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            Assert.Equal(49, drawer.GetCount(0));
            Assert.Equal(50, Held(Wood));

            // With no room at all, Interact returns false, reports a full inventory and moves
            // nothing.
            Assert.False(Slot(drawer, 0).Interact(Player, false, false));
            Assert.Equal("Inventory full", LastMessage);
            Assert.Equal(49, drawer.GetCount(0));
            Assert.Equal(50, Held(Wood));
        }

        [Fact]
        public void Free_TheTakeOneKeyOnAnEmptyTypedCompartment_FreesIt()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 30);
            // Taking all 30, less than a stack, empties the compartment but leaves it typed to
            // Wood.
            Slot(drawer, 0).Interact(Player, false, false);
            Assert.Equal("Wood", drawer.GetItem(0));

            // Ctrl plus use on an empty but typed compartment clears its item and reports it free.
            StandIn.HoldKey(KeyCode.LeftControl);
            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            Assert.Equal("", drawer.GetItem(0));
            Assert.Equal("The drawer is free for another item", LastMessage);
            Assert.Contains("Empty", Slot(drawer, 0).GetHoverText());
        }

        [Fact]
        public void StoreAll_StoresEveryMatchingStack_AndKeepsWhatDoesNotFit()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 1100);
            Give("Wood", 130);
            Give("Stone", 20);

            // The alt flag stores every matching stack: 1100 + 100 fills to 1200, 30 Wood stays
            // carried, and Stone is untouched.
            Assert.True(Slot(drawer, 0).Interact(Player, false, true));
            Assert.Equal(1200, drawer.GetCount(0));
            Assert.Equal(30, Held(Wood));
            Assert.Equal(20, Held("$item_stone"));
        }

        [Fact]
        public void UseItem_AdoptsAFreeCompartment_OrSaysWhyNot()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            var wood = Give("Wood", 40);
            // A free compartment adopts the item used on it and takes the whole 40.
            Assert.True(Slot(drawer, 1).UseItem(Player, wood));
            Assert.Equal("Wood", drawer.GetItem(1));
            Assert.Equal(40, drawer.GetCount(1));
            Assert.Equal(0, Held(Wood));

            // Each refusal below still returns true and gives a message saying why.
            var resin = Give("Resin", 5);
            resin.m_equipped = true;
            Assert.True(Slot(drawer, 0).UseItem(Player, resin));
            Assert.Equal("Unequip it first", LastMessage);
            Assert.True(Slot(drawer, 0).UseItem(Player, Give("Club", 1)));
            Assert.Equal("Drawers only take stackable items", LastMessage);
            // A blacklisted item gets the same message as a non-stackable one and stays carried.
            ModConfig.Blacklist.Value = "Coins, Resin";
            resin.m_equipped = false;
            Assert.True(Slot(drawer, 0).UseItem(Player, resin));
            Assert.Equal("Drawers only take stackable items", LastMessage);
            Assert.Equal(5, Held("$item_resin"));
            // Compartment 1 holds Wood, so Stone is refused there, and compartment 0 stays free.
            Assert.True(Slot(drawer, 1).UseItem(Player, Give("Stone", 5)));
            Assert.Equal("This drawer holds something else", LastMessage);
            Assert.True(drawer.IsFree(0));
            Assert.Equal(40, drawer.GetCount(1));

            // Wood with data of its own is not wood without: it neither joins it nor takes it along.
            var marked = Give("Wood", 50);
            // The marked 50 is refused by the plain Wood compartment and adopts free compartment 0
            // alone. The plain 20 stays carried.
            marked.m_customData["crafter"] = "Ann";
            Give("Wood", 20);
            Assert.True(Slot(drawer, 1).UseItem(Player, marked));
            Assert.Equal("This drawer holds something else", LastMessage);
            Assert.True(Slot(drawer, 0).UseItem(Player, marked));
            Assert.Equal((50, 40, 20), (drawer.GetCount(0), drawer.GetCount(1), Held(Wood)));
            // The marked stack's custom data is stored with compartment 0, and ItemInfo.ReadData
            // parses it back, while compartment 1 keeps empty data.
            Assert.Equal("Ann", ItemInfo.ReadData(drawer.GetData(0))["crafter"]);
            Assert.Equal("", drawer.GetData(1));
        }

        [Fact]
        public void OwnerElsewhere_WithTheMod_AppliesTheChangeAndGivesBack_WithoutItLosesOwnership()
        {
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 100);
            var view = drawer.GetComponent<ZNetView>();
            // Peer 2 owns the drawer, so Interact sends it one change request and the local count
            // stays 100 until the owner applies it.
            OwnedByPeerWithTheMod(drawer);

            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            var change = Assert.Single(view.Sent);
            Assert.Equal((2L, "arcade_drawer_change"), (change.Target, change.Method));
            Assert.Equal(100, drawer.GetCount(0));

            // Acting as peer 2 receiving from peer 1: the owner removes 50 and sends a give back
            // to peer 1.
            ZDOMan.SetSessionID(2L);
            view.Deliver(1L, change.Method, change.Args);
            ZDOMan.SetSessionID(1L);
            Assert.Equal(50, drawer.GetCount(0));
            var give = view.Sent.Last();
            Assert.Equal((1L, "arcade_drawer_give"), (give.Target, give.Method));
            Assert.Equal(0, Held(Wood));

            // The stack reaches the inventory only when the give is delivered.
            view.Deliver(2L, give.Method, give.Args);
            Assert.Equal(50, Held(Wood));

            // Peer 3 has sent no hello. The interacting peer takes ownership, applies the take
            // itself (50 → 0, 100 carried) and sends nothing more.
            Zdo(drawer).SetOwner(3L);
            Assert.True(Slot(drawer, 0).Interact(Player, false, false));
            Assert.Equal(1L, Zdo(drawer).GetOwner());
            Assert.Equal(0, drawer.GetCount(0));
            Assert.Equal(100, Held(Wood));
            Assert.Equal(2, view.Sent.Count);
        }

        [Fact]
        public void Destroyed_SpillsIntoCargoCrates_ASecondWhenTheFirstIsFull()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "Wood", 600);
            Fill(drawer, 1, "CopperOre", 250);
            var zdo = Zdo(drawer);

            // Wood at 50 a stack makes 12 stacks and CopperOre at 30 makes 9. These 21 stacks fill
            // one crate at 16 and spill the rest into a second. Totals are kept, and the item and
            // count entries in the ZDO are cleared.
            drawer.GetComponent<WearNTear>().Destroy();
            Assert.True(drawer == null);
            var crates = Object.FindObjectsOfType<Container>();
            Assert.Equal(2, crates.Length);
            Assert.Equal(16, crates[0].GetInventory().GetAllItems().Count);
            var all = crates.SelectMany(c => c.GetInventory().GetAllItems()).ToList();
            Assert.Equal(600, all.Where(i => i.m_shared.m_name == Wood).Sum(i => i.m_stack));
            Assert.Equal(250, all.Where(i => i.m_shared.m_name == "$item_copperore").Sum(i => i.m_stack));
            Assert.Equal("", zdo.GetString("arcade_drawer_item0".GetStableHashCode()));
            Assert.Equal(0, zdo.GetInt("arcade_drawer_count1".GetStableHashCode()));
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void Capacity_IsStacksPerCompartmentTimesMaxStack_AndCapsWhatGoesIn()
        {
            // 12 stacks × 50 = 600 Wood, so 100 of the 700 stay carried.
            var drawer = PlaceDrawer("arcade_drawer_wood_x2"); // 24 stacks: 12 a compartment
            Assert.True(Slot(drawer, 0).UseItem(Player, Give("Wood", 700)));
            Assert.Equal(600, drawer.GetCount(0));
            Assert.Equal(100, Held(Wood));
            // Using the rest on the full compartment gives the full message.
            Assert.True(Slot(drawer, 0).UseItem(Player, Player.GetInventory().GetAllItems()[0]));
            Assert.Equal("This drawer is full", LastMessage);

            // CopperOre stacks to 30, so 12 × 30 = 360 go in and 40 stay carried.
            Assert.True(Slot(drawer, 1).UseItem(Player, Give("CopperOre", 400)));
            Assert.Equal(360, drawer.GetCount(1));
            Assert.Equal(40, Held("$item_copperore"));
            // RoomFor is 0 for the held item once full, and 0 for any other item because the
            // compartment holds CopperOre.
            Assert.Equal(0, drawer.RoomFor(1, "CopperOre", ""));
            Assert.Equal(0, drawer.RoomFor(1, "Wood", ""));

            // One stack of CopperOre is 30, so the hover shows 360 over 30. Stock above the
            // lowered capacity is kept.
            ModConfig.Tier(TierDef.Wood).Stacks.Value = 1; // never under one stack a compartment
            Assert.Contains("360 / 30", Slot(drawer, 1).GetHoverText());
        }

        [Fact]
        public void Holds_MatchesByPrefabName_OrBySharedName()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "Wood", 10);

            // Holds accepts the clone name, the prefab name in another case, and the shared name.
            // Another item, or the other compartment, does not match.
            Assert.True(drawer.Holds(0, "Wood(Clone)", ""));
            Assert.True(drawer.Holds(0, "wood", ""));
            Assert.True(drawer.Holds(0, Wood, ""));
            Assert.False(drawer.Holds(0, "FineWood", ""));
            Assert.False(drawer.Holds(1, "Wood", ""));

            // Without a drop prefab the item still matches by shared name and is stored: 10 + 5 =
            // 15.
            var noPrefab = Give("Wood", 5);
            noPrefab.m_dropPrefab = null;
            Assert.True(Slot(drawer, 0).UseItem(Player, noPrefab));
            Assert.Equal(15, drawer.GetCount(0));
        }

        [Fact]
        public void RefusedAdd_IsHandedBackToTheAsker()
        {
            var drawer = PlaceDrawer();
            // The alt use sends one change asking the owner to store the carried 150 into the
            // 1000.
            Fill(drawer, 0, "Wood", 1000);
            var view = drawer.GetComponent<ZNetView>();
            OwnedByPeerWithTheMod(drawer);
            Give("Wood", 150);
            Assert.True(Slot(drawer, 0).Interact(Player, false, true));
            var change = Assert.Single(view.Sent);

            // Before the request arrives, the owner stores 100 of its own: only 100 of the 150 still fit.
            ZDOMan.SetSessionID(2L);
            // 1100 + 100 reaches 1200, so the owner stores 100 of the 150 and gives back 50.
            Fill(drawer, 0, "Wood", 100);
            view.Deliver(1L, change.Method, change.Args);
            ZDOMan.SetSessionID(1L);
            Assert.Equal(1200, drawer.GetCount(0));

            var give = view.Sent.Last();
            Assert.Equal((1L, "arcade_drawer_give"), (give.Target, give.Method));
            // The refused 50 comes back through the give call, with a message naming the item.
            view.Deliver(2L, give.Method, give.Args);
            Assert.Equal(50, Held(Wood));
            Assert.Equal("No room in the drawer: Wood back x50", LastMessage);
        }

        [Fact]
        public void Destroyed_WithoutCargoCrates_DropsTheStockInStacksOfAtMostMaxStack()
        {
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "Wood", 120);
            Fill(drawer, 1, "CopperOre", 70);
            // With the ZNetScene gone no cargo crate is placed, so the stock drops as loose items.
            Object.Destroy(ZNetScene.instance.gameObject);

            drawer.GetComponent<WearNTear>().Destroy();
            Assert.Empty(Object.FindObjectsOfType<Container>());
            var drops = Object.FindObjectsOfType<ItemDrop>().Select(d => (d.m_itemData.m_shared.m_name, d.m_itemData.m_stack));
            // 120 Wood at 50 a stack splits into 50, 50, 20; 70 CopperOre at 30 splits into 30,
            // 30, 10.
            Assert.Equal(new[] { (Wood, 50), (Wood, 50), (Wood, 20), ("$item_copperore", 30), ("$item_copperore", 30),
                ("$item_copperore", 10) }, drops);
        }
    }
}
