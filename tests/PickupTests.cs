/*
 * Exercises ground pickup into drawers. Items are dropped the way the game drops them, then one
 * pickup interval is stepped through. The tests then check which stacks moved into which
 * compartment and what stayed on the ground.
 */
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    public class PickupTests : WorldTest
    {
        // Items dropped on the ground the way the game drops them.
        private static ItemDrop Drop(string prefab, int amount, float x)
        {
            var item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(prefab);
            return ItemDrop.DropItem(item, amount, new Vector3(x, 0f, 2f), Quaternion.identity);
        }

        // One pickup interval of frames.
        private static void WaitInterval()
        {
            // Steps a quarter second at a time until t passes the interval, so at least one full
            // interval elapses; an interval of 1 gives five steps, or 1.25 s.
            for (float t = 0f; t <= ModConfig.PickupInterval.Value; t += 0.25f) StandIn.Step(0.25f);
        }

        [Fact]
        public void GroundWood_NearADrawerHoldingWood_GoesIntoIt_BeyondTheRangeStays()
        {
            ModConfig.PickupRange.Value = 5f;
            var drawer = PlaceDrawer();
            Fill(drawer, 0, "Wood", 10);
            var wood = Drop("Wood", 30, 3f);
            var far = Drop("Wood", 20, 8f);
            // The x positions 2, 3 and 8 lie either side of the 5 m range set above.
            var marked = Drop("Wood", 5, 2f);
            // Custom data keeps an item out of the drawer, as the last assert expects.
            marked.m_itemData.m_customData["crafter"] = "Ann";

            WaitInterval();

            // Unity's == reports a destroyed object as null: the whole stack was taken and the
            // drop was removed.
            Assert.True(wood == null);
            Assert.Equal(40, drawer.GetCount(0));
            Assert.Equal(20, far.m_itemData.m_stack);
            Assert.Equal(5, marked.m_itemData.m_stack);
        }

        [Fact]
        public void Pickup_GoesOnlyIntoCompartmentsHoldingTheItem_TheRestStays()
        {
            ModConfig.Tier(TierDef.Wood).Stacks.Value = 2; // one stack of 50 a compartment
            var drawer = PlaceDrawer("arcade_drawer_wood_x2");
            Fill(drawer, 0, "Wood", 40);
            var wood = Drop("Wood", 30, 3f);
            var stone = Drop("Stone", 5, -3f);
            // A foreign owner on the stone lets the test confirm that an item with no matching
            // compartment is left as it was, owner included.
            stone.GetComponent<ZNetView>().GetZDO().SetOwner(3L);

            WaitInterval();

            Assert.Equal(50, drawer.GetCount(0));
            Assert.Equal(0, drawer.GetCount(1));
            Assert.Equal("", drawer.GetItem(1));
            // Compartment 0 held 40 of 50, so only 10 of the 30 fit. The 20 left must show both on
            // the item and in its ZDO stack value.
            Assert.Equal(20, wood.m_itemData.m_stack);
            Assert.Equal(20, wood.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_stack));
            Assert.Equal(5, stone.m_itemData.m_stack);
            Assert.Equal(3L, stone.GetComponent<ZNetView>().GetZDO().GetOwner());
        }
    }
}
