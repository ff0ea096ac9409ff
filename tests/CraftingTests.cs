/*
 * Tests that drawer stock within range counts toward, and pays for, the local player's recipe and
 * building requirements while a crafting context is entered. The helpers place a drawer holding 20
 * Wood, give the player a few carried Wood, and build throwaway recipes that produce Coal. Crafts
 * go through the game's own crafting panel. Dispose zeroes the context's nesting counter by
 * reflection, so a test that enters without exiting cannot carry drawer stock into the next test.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    // Crafting and building from drawer stock (jobs 26-28) and the rules they rest on.
    public class CraftingTests : WorldTest
    {
        private static ItemDrop Item(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();

        private static Piece.Requirement Req(string prefab, int amount) =>
            new Piece.Requirement { m_resItem = Item(prefab), m_amount = amount };

        /// <summary>
        /// Every test recipe yields Coal, so a successful craft shows as one Coal in the inventory;
        /// oneOf sets m_requireOnlyOneIngredient, under which a single covered requirement is
        /// enough.
        /// </summary>
        private static Recipe Recipe(bool oneOf, params Piece.Requirement[] reqs) =>
            new Recipe { m_item = Item("Coal"), m_requireOnlyOneIngredient = oneOf, m_resources = reqs };

        /// <summary>
        /// A quality of -1 counts every quality; tests pass 1 or 2 to check the quality filter on
        /// drawer stock.
        /// </summary>
        private static int Wood(int quality = -1) => Player.GetInventory().CountItems("$item_wood", quality);

        // A drawer in range holds 20 Wood; the player carries `carried`.
        private static Drawer Stock(int carried = 3)
        {
            Drawer drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 20);
            if (carried > 0) Give("Wood", carried);
            return drawer;
        }

        // Selects the recipe in the crafting panel and lets the game craft it.
        private static void Craft(Recipe recipe)
        {
            // The recipe is added before the panel refresh so UpdateCraftingPanel lists it;
            // DoCrafting then crafts the recipe the panel holds.
            ObjectDB.instance.m_recipes.Add(recipe);
            InventoryGui.instance.UpdateCraftingPanel();
            InventoryGui.instance.DoCrafting(Player);
        }

        public override void Dispose()
        {
            // _depth is the counter that Enter and Exit move. The quality test enters without
            // exiting, so it is reset before the base teardown.
            Traverse.Create(typeof(CraftContext)).Field("_depth").SetValue(0);
            base.Dispose();
        }

        [Fact]
        public void Job26_Counts_IncludeDrawerStock_WhileCraftingOrBuilding()
        {
            Stock();
            Recipe recipe = Recipe(false, Req("Wood", 10));
            Piece piece = ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<Piece>();

            // The 3 carried plus the 20 stored make 23, at least 10, so both the recipe and the
            // workbench piece pass. Outside those checks Wood() still sees only the 3 carried.
            Assert.True(Player.HaveRequirements(recipe, false, 1, 1));
            Assert.True(Player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
            Assert.Equal(3, Wood());
            Transform row = InventoryGui.instance.m_recipeRequirementList[0].transform;
            InventoryGui.SetupRequirement(row, recipe.m_resources[0], Player, true, 1, 1);
            // The requirement row shows the combined 23 against the 10 needed.
            Assert.Equal("23/10", row.Find("res_amount").GetComponent<TMP_Text>().text);

            // With the setting off, only the 3 carried count, which is below 10.
            ModConfig.CraftFromDrawers.Value = false;
            Assert.False(Player.HaveRequirements(recipe, false, 1, 1));
            Assert.False(Player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        }

        [Fact]
        public void Counts_LeaveOutDrawersOutOfRange_AndOtherPlayers()
        {
            Drawer drawer = Stock();
            Recipe recipe = Recipe(false, Req("Wood", 10));
            // A second Player with 3 Wood. With m_localPlayer pointing at the test player, drawer
            // stock is not added for this one, so its 3 fall short of 10.
            Player other = new GameObject("Other").AddComponent<Player>();
            Player.m_localPlayer = Player;
            other.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 3);
            Assert.False(other.HaveRequirements(recipe, false, 1, 1));

            // Moving the drawer one metre past CraftRange and stepping the world drops it from the
            // count, leaving the 3 carried.
            drawer.transform.position = new Vector3(ModConfig.CraftRange.Value + 1f, 0f, 2f);
            Example.World.Step();
            Assert.False(Player.HaveRequirements(recipe, false, 1, 1));
        }

        [Fact]
        public void Job27_OneOfRecipe_FindsTheFirstCoveredIngredient_AndPullsItsShortfall()
        {
            Drawer drawer = Stock();
            Recipe recipe = Recipe(true, Req("Resin", 5), Req("Wood", 10));

            // Resin is neither carried nor stored, so the first covered ingredient is Wood, with
            // amount 10.
            ItemDrop.ItemData first = Player.GetFirstRequiredItem(Player.GetInventory(), recipe, 1, out int amount, out _, 1);
            Assert.Equal("$item_wood", first?.m_shared.m_name);
            Assert.Equal(10, amount);

            Craft(recipe);
            // Paying 10 uses the 3 carried and pulls the 7 still missing from the drawer, so 20 -
            // 7 = 13 are left.
            Assert.Equal(13, drawer.GetCount(0));
            Assert.Equal(0, Wood());
            Assert.Equal(1, Player.GetInventory().CountItems("$item_coal"));
        }

        [Fact]
        public void OneOfRecipe_PaidFromTheInventory_LeavesTheDrawersAlone()
        {
            Drawer drawer = Stock();
            Give("Resin", 5);

            // Resin comes first and the inventory covers it, so the 5 Resin pay and no Wood moves.
            Craft(Recipe(true, Req("Resin", 5), Req("Wood", 10)));
            Assert.Equal(0, Player.GetInventory().CountItems("$item_resin"));
            Assert.Equal(20, drawer.GetCount(0));
            Assert.Equal(3, Wood());
        }

        [Fact]
        public void Job28_Paying_TakesTheShortfallFromTheDrawer()
        {
            Drawer drawer = Stock();

            // ConsumeResources called directly follows the same rule: 3 carried, 7 taken from the
            // drawer, 13 left.
            Player.ConsumeResources(new[] { Req("Wood", 10) }, 0, -1, 1);
            Assert.Equal(13, drawer.GetCount(0));
            Assert.Equal(0, Wood());
        }

        [Fact]
        public void Context_NestsAsACounter_AndIsLeftWhenTheGameThrows()
        {
            Stock();
            // Enter nests as a counter. Drawer stock stays visible after the inner Exit (23) and
            // goes only after the outer Exit (3).
            bool outer = CraftContext.Enter(Player);
            bool inner = CraftContext.Enter(Player);
            CraftContext.Exit(inner);
            Assert.Equal(23, Wood());
            CraftContext.Exit(outer);
            Assert.Equal(3, Wood());
            // An extra Exit(true) at depth zero does not stop a later Enter from showing the 23
            // again.
            CraftContext.Exit(true);
            bool again = CraftContext.Enter(Player);
            Assert.Equal(23, Wood());
            CraftContext.Exit(again);

            // A null recipe makes the game method throw, and the context it entered is still left,
            // so Active is false afterwards.
            Assert.Throws<NullReferenceException>(() => Player.HaveRequirements((Recipe)null, false, 1, 1));
            Assert.False(CraftContext.Active);
        }

        [Fact]
        public void DrawerStock_IsFoundBySharedAndByPrefabName()
        {
            Drawer drawer = Stock(carried: 0);
            // The shared name, the prefab name and the clone name all resolve to the same
            // compartment.
            Assert.Equal(20, DrawerNetwork.CraftCount("$item_wood"));
            Assert.Equal(20, DrawerNetwork.CraftCount("Wood"));
            Assert.Equal(20, DrawerNetwork.CraftCount("Wood(Clone)"));

            // TakeForCraft returns how many it took; two takes of 5 leave 10.
            Assert.Equal(5, DrawerNetwork.TakeForCraft("$item_wood", 5));
            Assert.Equal(5, DrawerNetwork.TakeForCraft("Wood", 5));
            Assert.Equal(10, drawer.GetCount(0));
        }

        [Fact]
        public void DrawerStock_CountsOnlyAtQualityOneOrBelow()
        {
            Stock();
            // Entered without an Exit; Dispose resets the counter. Drawer stock joins counts only
            // at quality 1 or below: 3 + 20 at quality 1 and nothing at quality 2.
            CraftContext.Enter(Player);
            Assert.Equal(23, Wood(1));
            Assert.Equal(0, Wood(2));
        }

        [Fact]
        public void Without_HidesDrawerStock_AndRestoresTheContext()
        {
            Stock(carried: 0);
            CraftContext.Enter(Player);
            Assert.True(Player.GetInventory().HaveItem("$item_wood"));

            bool have = true;
            int count = -1;
            // Inside Without the drawer stock is hidden, and nothing is carried, so both reads
            // come up empty. Calling Exit(true) inside does not stop Without from restoring the
            // outer context, so Wood() reads 20 afterwards.
            CraftContext.Without(() =>
            {
                have = Player.GetInventory().HaveItem("$item_wood");
                count = Wood();
                CraftContext.Exit(true);
            });
            Assert.False(have);
            Assert.Equal(0, count);
            // An exception from the action still propagates, and the context is restored anyway.
            Assert.Throws<InvalidOperationException>(() => CraftContext.Without(() => throw new InvalidOperationException()));
            Assert.Equal(20, Wood());
        }
    }
}
