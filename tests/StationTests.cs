/*
 * Checks stations that draw from nearby drawers: smelters and kilns, fed by hand or by the
 * auto-feed that runs once a second, plus fires, fermenters and cooking stations. Each test stocks
 * a drawer compartment by compartment, then places a station. It drives the station through the
 * game's own method or a one-second step. Results are read from the station's ZDO, its private
 * queue methods and the drawer counts.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    // Jobs 29–34: stations fed from drawers, each started with the station's own method.
    public class StationTests : WorldTest
    {
        /// <summary>
        /// Steps one frame after placing, so the station's start-up runs before the test uses it.
        /// </summary>
        private static T Station<T>(string prefab, float x = 3f) where T : Component
        {
            var station = ArcadeDrawers.Example.World.Place(prefab, new Vector3(x, 0f, 0f)).GetComponent<T>();
            ArcadeDrawers.Example.World.Step();
            return station;
        }

        private static ZNetView View(Component station) => station.GetComponent<ZNetView>();
        private static float Fuel(Component station) => View(station).GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
        private static int Queue(Smelter smelter) => Traverse.Create(smelter).Method("GetQueueSize").GetValue<int>();
        private static string QueuedOre(Smelter smelter) => Traverse.Create(smelter).Method("GetQueuedOre").GetValue<string>();
        /// <summary>
        /// Builds a recipe from two item prefabs, so a test can give a station conversions of its
        /// own.
        /// </summary>
        private static Smelter.ItemConversion Conversion(string from, string to) => new Smelter.ItemConversion
        {
            m_from = ObjectDB.instance.GetItemPrefab(from).GetComponent<ItemDrop>(),
            m_to = ObjectDB.instance.GetItemPrefab(to).GetComponent<ItemDrop>(),
        };

        private static void Shift() => StandIn.HoldKey(KeyCode.LeftShift);

        // One UpdateSmelter of the game (it runs once a second).
        private static void Second() => StandIn.Step(1f);

        private static Drawer DrawerWith(params (string prefab, int amount)[] stock)
        {
            // A single item gets a one-compartment drawer; several items get an x4, with item i
            // going to compartment i.
            var drawer = PlaceDrawer(stock.Length > 1 ? "arcade_drawer_wood_x4" : "arcade_drawer_wood_x1");
            for (int i = 0; i < stock.Length; i++)
                for (int left = stock[i].amount; left > 0; left -= 30)
                    Fill(drawer, i, stock[i].prefab, Mathf.Min(30, left));
            return drawer;
        }

        [Fact]
        public void Job29_SmelterFuelByHand_TakesCoalFromDrawers()
        {
            var drawer = DrawerWith(("Coal", 30));
            var smelter = Station<Smelter>("smelter");

            // A plain click adds one coal: fuel goes from 0 to 1 and the drawer from 30 to 29.
            Assert.True(smelter.OnAddFuel(null, Player, null));
            Assert.Equal(1f, Fuel(smelter));
            Assert.Equal(29, drawer.GetCount(0));

            Shift();
            Assert.True(smelter.OnAddFuel(null, Player, null));
            // With shift held, the smelter tops up to 20, taking 19 more and leaving 10.
            Assert.Equal(20f, Fuel(smelter));
            Assert.Equal(10, drawer.GetCount(0));

            // Now full, so it refuses; an item given by hand that isn't fuel gets the wrong-item
            // message.
            Assert.False(smelter.OnAddFuel(null, Player, null));
            Assert.False(smelter.OnAddFuel(null, Player, Give("CopperOre", 1)));
            Assert.Equal(new[] { "It's full", "Wrong item" }, Player.Messages.GetRange(Player.Messages.Count - 2, 2));
        }

        [Fact]
        public void Job30_SmelterOreByHand_ShiftQueuesTheQueuedOreUpToTheRoom()
        {
            var drawer = DrawerWith(("CopperOre", 30), ("TinOre", 30));
            var smelter = Station<Smelter>("smelter");
            Give("TinOre", 1);
            // The click queues the player's one TinOre, which makes tin the queued ore that shift
            // repeats.
            Assert.True(smelter.OnAddOre(null, Player, null));

            Shift();
            Assert.True(smelter.OnAddOre(null, Player, null));
            Assert.Equal((10, "TinOre"), (Queue(smelter), QueuedOre(smelter)));
            // The queue holds 10. One is already queued, so 9 come from the tin compartment (30 to
            // 21) and the copper is left alone.
            Assert.Equal((30, 21), (drawer.GetCount(0), drawer.GetCount(1)));
        }

        [Fact]
        public void Job30_OreByHand_KilnPassesOverBlacklistedWood_AndWrongItemWontWork()
        {
            ModConfig.AutoFeedKilnWoodBlacklist.Value = "FineWood";
            var drawer = DrawerWith(("FineWood", 30), ("RoundLog", 30));
            var kiln = Station<Smelter>("charcoal_kiln");

            Assert.True(kiln.OnAddOre(null, Player, null));
            // FineWood is blacklisted, so the kiln skips the first compartment and takes one
            // RoundLog.
            Assert.Equal((1, "RoundLog"), (Queue(kiln), QueuedOre(kiln)));
            Assert.Equal((30, 29), (drawer.GetCount(0), drawer.GetCount(1)));

            Shift();
            var smelter = Station<Smelter>("smelter", -3f);
            Assert.False(smelter.OnAddOre(null, Player, Give("Wood", 1)));
            Assert.Equal("Won't work", Player.Messages[^1]);
        }

        [Fact]
        public void Job31_AutoFeed_TopsUpFuel_AndStartsOnTheFirstRecipeTheDrawersSupply()
        {
            var drawer = DrawerWith(("Coal", 30), ("TinOre", 25));
            var smelter = Station<Smelter>("smelter");

            Second();

            // One tick takes 20 coal for full fuel (30 to 10) and 10 tin for a full queue (25 to
            // 15). No copper is stocked, so the tin recipe is the first one supplied.
            Assert.Equal(20f, Fuel(smelter));
            Assert.Equal((10, "TinOre"), (Queue(smelter), QueuedOre(smelter)));
            Assert.Equal((10, 15), (drawer.GetCount(0), drawer.GetCount(1)));
        }

        [Fact]
        public void Job31_AutoFeed_KilnTakesWoodOnlyWithFeedWood_NeverABlacklistedWood()
        {
            (ModConfig.AutoFeedReserveWood.Value, ModConfig.AutoFeedKilnWoodBlacklist.Value) = (0, "FineWood");
            var drawer = DrawerWith(("FineWood", 30), ("RoundLog", 30));
            var kiln = Station<Smelter>("charcoal_kiln");

            Second();
            // Without the wood switch the kiln gets nothing.
            Assert.Equal(0, Queue(kiln));

            ModConfig.AutoFeedWood.Value = true;
            Second();
            // With the switch on, 25 RoundLog go in (30 to 5), while the blacklisted FineWood
            // stays at 30.
            Assert.Equal((25, "RoundLog"), (Queue(kiln), QueuedOre(kiln)));
            Assert.Equal((30, 5), (drawer.GetCount(0), drawer.GetCount(1)));
        }

        [Fact]
        public void Job31_AutoFeed_NothingWhileTheOutputDrawerIsFull()
        {
            // One stack per compartment on the x4 drawer, so the copper output compartment counts
            // as full.
            ModConfig.Tier(TierDef.Wood).Stacks.Value = 4;
            var drawer = DrawerWith(("CopperOre", 20), ("Copper", 30));
            var smelter = Station<Smelter>("smelter");

            Second();

            Assert.Equal(0, Queue(smelter));
            Assert.Equal(20, drawer.GetCount(0));
        }

        [Fact]
        public void AutoFeed_KeepsTheReserves()
        {
            (ModConfig.AutoFeedReserveCoal.Value, ModConfig.AutoFeedReserveOre.Value) = (20, 20);
            var drawer = DrawerWith(("Coal", 25), ("CopperOre", 35));
            var smelter = Station<Smelter>("smelter");
            // Ten fuel already in the smelter leaves room for ten more.
            for (int i = 0; i < 10; i++) View(smelter).InvokeRPC("RPC_AddFuel");

            Second();

            // Coal at 25 over a reserve of 20 allows 5, so fuel reaches 15. Ore at 35 allows 15,
            // but the queue holds 10, which leaves 25.
            Assert.Equal((15f, 10), (Fuel(smelter), Queue(smelter)));
            Assert.Equal((20, 25), (drawer.GetCount(0), drawer.GetCount(1)));
        }

        [Fact]
        public void AutoFeed_KilnInputIsAnOutputOfCoalOrAWoodName()
        {
            var drawer = DrawerWith(("Wood", 30), ("Resin", 30));
            var smelter = Station<Smelter>("smelter");
            // The recipes are swapped so that wood feeds the smelter and resin feeds the kiln.
            smelter.m_conversion = new List<Smelter.ItemConversion> { Conversion("Wood", "Tin") };
            var kiln = Station<Smelter>("charcoal_kiln", -3f);
            kiln.m_conversion = new List<Smelter.ItemConversion> { Conversion("Resin", "Coal") };

            Second();
            // The smelter's input is named Wood, and the kiln's recipe yields Coal. Both count as
            // wood, so nothing moves until the wood switch is on.
            Assert.Equal((0, 0), (Queue(smelter), Queue(kiln)));

            (ModConfig.AutoFeedWood.Value, ModConfig.AutoFeedReserveWood.Value) = (true, 0);
            Second();
            // Then each station fills its queue: 10 for the smelter, 25 for the kiln.
            Assert.Equal((10, 25), (Queue(smelter), Queue(kiln)));
        }

        [Fact]
        public void KilnWoodBlacklist_CountsOnlyWithProtectRareWood()
        {
            // Blackwood is blacklisted by default while ProtectRareWood is on.
            Assert.True(ModConfig.IsWoodKilnBlacklisted("Blackwood"));
            (ModConfig.AutoFeedWood.Value, ModConfig.AutoFeedReserveWood.Value) = (true, 0);
            ModConfig.AutoFeedProtectRareWood.Value = false;
            Assert.False(ModConfig.IsWoodKilnBlacklisted("Blackwood"));
            var drawer = DrawerWith(("FineWood", 30));
            var kiln = Station<Smelter>("charcoal_kiln");
            Second();
            // With ProtectRareWood off, the FineWood goes in: 25 of it.
            Assert.Equal((25, "FineWood"), (Queue(kiln), QueuedOre(kiln)));
        }

        [Fact]
        public void FuelByHand_DrainsTheInventoryBeforeTheDrawers()
        {
            var drawer = DrawerWith(("Coal", 30));
            var smelter = Station<Smelter>("smelter");
            Give("Coal", 5);

            Shift();
            Assert.True(smelter.OnAddFuel(null, Player, null));

            // Shift fills the smelter to 20, taking the 5 in the inventory first and then 15 from
            // the drawer (30 to 15).
            Assert.Equal(20f, Fuel(smelter));
            Assert.Equal(0, Player.GetInventory().CountItems("$item_coal"));
            Assert.Equal(15, drawer.GetCount(0));
        }

        [Fact]
        public void AutoFeed_APeerThatDoesNotOwnTheSmelterDoesNotFeedIt()
        {
            var drawer = DrawerWith(("Coal", 30), ("CopperOre", 30));
            var smelter = Station<Smelter>("smelter");

            // Another session id means this peer does not own the smelter during the step; finally
            // restores the id even if the step throws.
            ZDOMan.SetSessionID(2L);
            try { Second(); }
            finally { ZDOMan.SetSessionID(1L); }

            Assert.Empty(View(smelter).Sent);
            Assert.Equal((0f, 0), (Fuel(smelter), Queue(smelter)));
            Assert.Equal((30, 30), (drawer.GetCount(0), drawer.GetCount(1)));
        }

        [Fact]
        public void Job32_Fireplace_UnlitFireTakesWoodFromDrawers_ShiftFills_ThenFull()
        {
            var drawer = DrawerWith(("Wood", 30));
            var fire = Station<Fireplace>("fire_pit");
            // A long step burns out whatever fuel the new fire had, so it starts unlit.
            StandIn.Step(6000f);
            Assert.False(fire.IsBurning());

            Assert.True(fire.Interact(Player, false, false));
            Assert.Equal((1f, 29), (Fuel(fire), drawer.GetCount(0)));

            // Held, the use repeats at the fire's interval (0.2 s), not every frame.
            for (int frame = 0; frame < 5; frame++)
            {
                StandIn.Step();
                fire.Interact(Player, true, false);
            }
            // Five held frames inside the interval add nothing. Once 0.2 s has passed, one held
            // use succeeds and the next one at once fails, taking the drawer from 29 to 28.
            Assert.Equal(29, drawer.GetCount(0));
            StandIn.Step(0.2f);
            Assert.True(fire.Interact(Player, true, false));
            Assert.False(fire.Interact(Player, true, false));
            Assert.Equal(28, drawer.GetCount(0));

            Shift();
            Assert.True(fire.Interact(Player, false, false));
            // Shift fills the fire to 10, taking 9 (28 to 19).
            Assert.Equal((10f, 19), (Fuel(fire), drawer.GetCount(0)));

            Assert.False(fire.Interact(Player, false, false));
            Assert.StartsWith("Can't add more", Player.Messages[^1]);
        }

        [Fact]
        public void Job32_Fireplace_PlainClickOnALitFireThatTurnsOff_IsLeftToTheGame()
        {
            var drawer = DrawerWith(("Wood", 30));
            var fire = Station<Fireplace>("fire_pit");
            fire.m_canTurnOff = true;

            // On a lit fire that can be turned off, the plain click turns it off instead of
            // fuelling it.
            Assert.True(fire.Interact(Player, false, false));

            Assert.False(fire.IsBurning());
            // The drawer stays at 30, and the fuel is only what the fire already had.
            Assert.Equal((2, 30), (Mathf.CeilToInt(Fuel(fire)), drawer.GetCount(0)));
        }

        [Fact]
        public void Job33_Fermenter_OffersAndTakesItsFirstConversionFromDrawers()
        {
            var drawer = DrawerWith(("MeadBaseTasty", 3));
            var fermenter = Station<Fermenter>("fermenter");
            // The roof flag is set by hand so the fermenter accepts input.
            Traverse.Create(fermenter).Field("m_hasRoof").SetValue(true);

            Assert.EndsWith("Add Mead base: Tasty (<color=orange>from drawers</color>)", fermenter.GetHoverText());

            Assert.True(fermenter.Interact(Player, false, false));
            Assert.Equal(2, drawer.GetCount(0));
            // The fermenter's Content key in its ZDO holds the name of the prefab it took.
            Assert.Equal("MeadBaseTasty", View(fermenter).GetZDO().GetString("Content".GetStableHashCode()));
        }

        [Fact]
        public void Job34_CookingStation_PutsRawMeatFromDrawers_AndRaisesTheSkill()
        {
            var drawer = DrawerWith(("RawMeat", 5));
            var station = Station<CookingStation>("piece_cookingstation");

            Assert.True(station.OnInteract(Player));

            Assert.Equal(4, drawer.GetCount(0));
            Assert.Equal("RawMeat", View(station).GetZDO().GetString("slot0".GetStableHashCode()));
            // Cooking from a drawer still raises the player's Cooking skill, by 0.4.
            Assert.Equal(0.4f, Player.RaisedSkills[Skills.SkillType.Cooking]);
        }
    }
}
