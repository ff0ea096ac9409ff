using System;
using System.IO;
using System.Linq;
using ArcadeDrawers.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcadeDrawers.Tests
{
    // Each test starts the example's world in a config folder of its own and stops it after.
    public abstract class WorldTest : IDisposable
    {
        protected readonly string ConfigDir =
            Path.Combine(Path.GetTempPath(), "arcade-drawers-tests", Guid.NewGuid().ToString("N"));

        protected WorldTest()
        {
            BepInEx.Logging.ManualLogSource.Lines.Clear();
            World.Start(ConfigDir);
        }

        protected string ConfigFile => Directory.GetFiles(ConfigDir, "*.cfg").Single();

        protected static Player Player => World.Player;

        // Puts items of the game's object database into the local player's inventory.
        protected static ItemDrop.ItemData Give(string prefab, int amount)
        {
            var item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = amount;
            item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(prefab);
            Assert.True(Player.GetInventory().AddItem(item));
            return item;
        }

        // A drawer placed in the world, as the player builds it.
        protected static Drawer PlaceDrawer(string prefab = "arcade_drawer_wood_x1", float x = 0f)
        {
            var drawer = World.Place(prefab, new Vector3(x, 0f, 2f)).GetComponent<Drawer>();
            World.Step();
            return drawer;
        }

        protected static DrawerSlot Slot(Drawer drawer, int slot) =>
            drawer.GetComponentsInChildren<DrawerSlot>().Single(s => s.m_slot == slot);

        // Leaves the given number of inventory cells free, the rest full of stone.
        protected static void FillInventory(int freeCells = 0)
        {
            var inventory = Player.GetInventory();
            for (int i = inventory.GetAllItems().Count; i < inventory.GetWidth() * inventory.GetHeight() - freeCells; i++)
                Give("Stone", 50);
        }

        protected static Ledger PlaceLedger()
        {
            var ledger = World.Place("arcade_drawer_ledger", new Vector3(0f, 0f, 1f)).GetComponent<Ledger>();
            World.Step();
            return ledger;
        }

        // The player uses the ledger, which opens its panel.
        protected static LedgerPanel OpenLedger(Ledger ledger = null)
        {
            Assert.True((ledger ?? PlaceLedger()).Interact(Player, false, false));
            World.Step();
            return Resources.FindObjectsOfTypeAll<LedgerPanel>().Single();
        }

        // Stores items into a compartment through the game's own call: the player uses the item on it.
        protected static void Fill(Drawer drawer, int slot, string prefab, int amount)
        {
            Assert.True(Slot(drawer, slot).UseItem(Player, Give(prefab, amount)));
            Assert.Equal(0, Player.GetInventory().CountItems(ObjectDB.instance.GetItemPrefab(prefab)
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_name));
        }

        public virtual void Dispose()
        {
            World.Stop();
            try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
        }
    }
}
