// The host's part: loads the plug-in as the loader does and starts a world on the stand-ins.
using System.IO;
using BepInEx;
using UnityEngine;

namespace ArcadeDrawers.Example
{
    public static class World
    {
        public static ArcadeDrawersPlugin Plugin { get; private set; }
        public static Player Player { get; private set; }

        // Starts the loader, then the game's main objects, then runs a few frames (Game.Start).
        public static void Start(string configDir)
        {
            Paths.ConfigPath = configDir;
            // A hard dependency: the loader loads Jotunn before the plug-in.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(Jotunn.Managers.PieceManager).TypeHandle);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<ArcadeDrawersPlugin>();

            new GameObject("_ZNet").AddComponent<ZNet>();
            new GameObject("_ObjectDB").AddComponent<ObjectDB>();
            new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            new GameObject("_GUI").AddComponent<InventoryGui>();
            new GameObject("_Chat").AddComponent<Chat>();
            Player = new GameObject("Player").AddComponent<Player>();
            new GameObject("_GameMain").AddComponent<Game>();
            Step(3);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) StandIn.Step();
        }

        // Places a piece of the scene where the player builds it.
        public static GameObject Place(string prefab, Vector3 position)
        {
            return Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity);
        }

        public static void Stop()
        {
            StandIn.DestroyAll();
        }
    }

    public static class Program
    {
        public static void Main()
        {
            World.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));

            var hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>();
            System.Console.WriteLine("Hammer pieces:");
            foreach (var piece in hammer.m_itemData.m_shared.m_buildPieces.m_pieces)
                System.Console.WriteLine("  " + piece.name);

            var drawer = World.Place("arcade_drawer_wood_x1", new Vector3(0f, 0f, 2f));
            World.Step();
            System.Console.WriteLine("Drawer hover: " + drawer.GetComponentInChildren<DrawerSlot>().GetHoverText());
            World.Stop();
        }
    }
}
