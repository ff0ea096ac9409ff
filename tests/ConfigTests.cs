/*
 * Tests the plug-in's configuration handling in a running world: hand edits to the .cfg file are
 * picked up by a file watcher and reloaded between frames, and settings pass between server and
 * clients through routed RPCs. One process plays both sides: Connect makes it a client of the
 * Server peer, and AsServer briefly switches its session id and server role so the plug-in answers
 * a request as the server would. Answers taken from ZRoutedRpc.instance.Sent are delivered back as
 * if from the server, and leaving is simulated by destroying the ConfigSync component on
 * Game.instance.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ArcadeDrawers.Example;
using UnityEngine;
using Xunit;
using Log = BepInEx.Logging.ManualLogSource;

namespace ArcadeDrawers.Tests
{
    public class ConfigTests : WorldTest
    {
        // Edits the .cfg file by hand, as a player does in an editor: "key = value" under its [section].
        private static string Edit(string text, string section, string key, string value)
        {
            // Captures the section header, the text up to the first line in it that starts with
            // "key = ", and that prefix, then replaces the rest of the line with value; [^\[]
            // stops the match at the next header, and only the first match is replaced. Example:
            // "DrawerSize = 0.5" under [0 - General] becomes "DrawerSize = 0.8".
            var block = new Regex(@"(\[" + Regex.Escape(section) + @"\][^\[]*?^" + key + @" = )[^\r\n]*", RegexOptions.Multiline);
            Assert.Matches(block, text);
            return block.Replace(text, "${1}" + value, 1);
        }

        /// <summary>
        /// Applies the changes one after another to a single read of the file, then writes it once.
        /// </summary>
        private void EditFile(params (string Section, string Key, string Value)[] changes) =>
            File.WriteAllText(ConfigFile, changes.Aggregate(File.ReadAllText(ConfigFile), (t, c) => Edit(t, c.Section, c.Key, c.Value)));

        private static int Reloads => Log.Lines.Count(l => l.Contains("Config reloaded"));

        // Runs frames, with short real pauses for the file watcher's thread, until the plug-in has reloaded the file.
        private static void FramesUntilReloaded(int before)
        {
            // Gives up after 300 tries, about three seconds of pauses; the assert then fails, and
            // it also fails if two reloads happened.
            for (int i = 0; i < 300 && Reloads == before; i++)
            {
                Thread.Sleep(10);
                StandIn.Step();
            }
            Assert.Equal(before + 1, Reloads);
        }

        private const long Client = 1L, Server = 2L;

        /// <summary>
        /// The wooden tier's stack count, whose own value is 24 in these tests.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<int> WoodStacks => ModConfig.Tier(TierDef.Wood).Stacks;

        // This process is a client connected to the server peer.
        private static void Connect()
        {
            ZNet.instance.m_isServer = false;
            ZNet.instance.SetServerPeer(Server);
        }

        // The host plays the server between frames: this process takes the server's id and role, then the client's again.
        private static T AsServer<T>(System.Func<T> server)
        {
            ZDOMan.SetSessionID(Server);
            ZNet.instance.m_isServer = true;
            try { return server(); }
            finally { ZDOMan.SetSessionID(Client); ZNet.instance.m_isServer = false; }
        }

        // The server's answer to a client's request, computed by the plug-in in the server's role.
        private static SentRpc ServerAnswer(int serverStacks) => AsServer(() =>
        {
            WoodStacks.Value = serverStacks;
            ZRoutedRpc.instance.Deliver(Client, "arcade_drawers_config_request");
            // The server-side value goes back to 24 before the roles switch back, so the client's
            // value can only change once the answer is delivered.
            WoodStacks.Value = 24;
            return ZRoutedRpc.instance.Sent.Last();
        });

        // The entries of a settings package: "section/key" and the value, in the order sent.
        private static System.Collections.Generic.List<(string Key, string Value)> Entries(SentRpc rpc)
        {
            // Package layout: an int count, then three strings per entry: section, key and value.
            // For example 1, "3 - Wooden Drawers", "Stacks", "30" gives ("3 - Wooden
            // Drawers/Stacks", "30").
            var package = (ZPackage)rpc.Args[0];
            return Enumerable.Range(0, package.ReadInt())
                .Select(_ => (package.ReadString() + "/" + package.ReadString(), package.ReadString())).ToList();
        }

        private static void Deliver(SentRpc rpc) => ZRoutedRpc.instance.Deliver(Server, rpc.Method, rpc.Args);

        public override void Dispose()
        {
            ZDOMan.SetSessionID(Client);
            base.Dispose();
        }

        private static Transform Label(Drawer drawer) => drawer.m_faces[0].Find("front").Find("label");

        [Fact]
        public void EditedFile_ReloadsWhileRunning_DrawersHammerAndFrontsFollow()
        {
            var drawer = PlaceDrawer();
            float labelWidth = Label(drawer).localScale.x;

            EditFile(("0 - General", "DrawerSize", "0.8"), ("3 - Wooden Drawers", "Requirements", "Stone:7"),
                ("6 - Drawer Front", "LabelWidth", "0.93"));
            FramesUntilReloaded(0);
            // One more frame after the reload, after which placed drawers are expected to show the
            // new size and label width.
            World.Step();

            Assert.Equal(0.8f, drawer.m_scale);
            Assert.Equal(Vector3.one * 0.8f, drawer.transform.Find("model").localScale);
            var piece = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces
                .m_pieces.Single(p => p.name == "arcade_drawer_wood_x1").GetComponent<Piece>();
            Assert.Equal(("Stone", 7), (piece.m_resources.Single().m_resItem.name, piece.m_resources.Single().m_amount));
            // The label's x scale follows LabelWidth in proportion: a scale s at the old 0.62
            // becomes s / 0.62 * 0.93, about 1.5 s.
            Assert.Equal(labelWidth / 0.62f * 0.93f, Label(drawer).localScale.x, 4);
        }

        [Fact]
        public void HalfWrittenFile_IsRetriedOnTheNextFrame()
        {
            string text = Edit(File.ReadAllText(ConfigFile), "0 - General", "DrawerSize", "0.8");
            // FileShare.None keeps the file locked while the new text is written, as a half-saved
            // file would be.
            using (var writer = new FileStream(ConfigFile, FileMode.Truncate, FileAccess.Write, FileShare.None))
            {
                writer.Write(System.Text.Encoding.UTF8.GetBytes(text));
                writer.Flush();
                // The watcher's flag is seen, then one more frame tries the reload while the file is still held.
                var flag = HarmonyLib.Traverse.Create(World.Plugin).Field<bool>("_configChanged");
                for (int i = 0; i < 300 && !flag.Value; i++) Thread.Sleep(10);
                // Two frames pass with the lock held; the flag stays set and DrawerSize keeps its
                // old 0.5, so a failed read leaves the change pending.
                World.Step(2);
                Assert.True(flag.Value);
                Assert.Equal(0.5f, ModConfig.DrawerSize.Value);
            }
            World.Step();

            Assert.Equal(0.8f, ModConfig.DrawerSize.Value);
        }
    
        [Fact]
        public void Client_AppliesTheServersSettings_WithoutWritingItsFile_UntilLeaving()
        {
            Connect();
            // Eight half-second steps give the plug-in four seconds to send its config request to
            // the server.
            for (int i = 0; i < 8; i++) StandIn.Step(0.5f);
            Assert.Contains(ZRoutedRpc.instance.Sent, r => r.Target == Server && r.Method == "arcade_drawers_config_request");
            var answer = ServerAnswer(100);
            Assert.Equal((Client, "arcade_drawers_config"), (answer.Target, answer.Method));
            string file = File.ReadAllText(ConfigFile);

            Deliver(answer);

            Assert.Equal(100, WoodStacks.Value);
            // Capacity is stacks times stack size: 100 stacks of 50 Wood give 5000.
            Assert.Equal(100 * 50, PlaceDrawer().CapacityFor(ItemInfo.Get("Wood")));
            Assert.Equal(file, File.ReadAllText(ConfigFile));
            // A local edit made while synced survives leaving and is written to the file then,
            // while Stacks falls back to the file's 24.
            ModConfig.LabelWidth.Value = 0.93f;
            Object.Destroy(Game.instance.GetComponent<ConfigSync>());
            Assert.Equal(24, WoodStacks.Value);
            Assert.Equal(0.93f, ModConfig.LabelWidth.Value);
            Assert.Contains("LabelWidth = 0.93", File.ReadAllText(ConfigFile));
            Assert.Contains("Stacks = 24", File.ReadAllText(ConfigFile));
            Assert.Contains("[Info:ArcadeDrawers] Left the server: ArcadeDrawers uses your own settings again.", Log.Lines);
        }

        [Fact]
        public void ServerAnswer_HoldsEveryEntryButTheLocalOnes()
        {
            // Every key goes out in file order except the Drawer Front section and three keys each
            // player keeps; other keys of those sections, such as Pickup/Range, are still sent.
            var sent = Entries(ServerAnswer(24)).Select(e => e.Key).ToList();

            var local = new[] { "0 - General/TakeOneKey", "0 - General/HammerTab", "7 - Pickup/Interval" };
            var all = ModConfig.File.Keys.Select(d => d.Section + "/" + d.Key).ToList();
            Assert.Equal(all.Where(k => !k.StartsWith("6 - Drawer Front/") && !local.Contains(k)), sent);
            Assert.Contains("7 - Pickup/Range", sent);
        }

        [Fact]
        public void ServerValues_SkipUnknownAndLocalOnlyKeys()
        {
            Connect();
            // Four entries: an unknown section, a Drawer Front key, a local key and Stacks. Only
            // Stacks may be applied, so the log reports 1 applied and the others keep their own
            // 0.58 and LeftControl.
            var package = new ZPackage();
            package.Write(4);
            foreach (string text in new[] { "9 - Later", "Feature", "on", "6 - Drawer Front", "PictureSize", "0.9",
                "0 - General", "TakeOneKey", "LeftAlt", "3 - Wooden Drawers", "Stacks", "100" })
                package.Write(text);

            ZRoutedRpc.instance.Deliver(Server, "arcade_drawers_config", package);

            Assert.Contains(Log.Lines, l => l.Contains("received from the server: 1 applied"));
            Assert.Equal(100, WoodStacks.Value);
            Assert.Equal(0.58f, ModConfig.PictureSize.Value);
            Assert.Equal(KeyCode.LeftControl, ModConfig.TakeOneKey.Value);
        }

        [Fact]
        public void FileEditedWhileSynced_KeepsTheServersValues_AndIsNotOverwritten()
        {
            Connect();
            Deliver(ServerAnswer(100));
            Assert.False(ModConfig.File.SaveOnConfigSet);

            int before = Reloads;
            EditFile(("3 - Wooden Drawers", "Stacks", "30"), ("6 - Drawer Front", "LabelWidth", "0.93"));
            FramesUntilReloaded(before);

            // The reload keeps the server's Stacks but takes the local LabelWidth, and the file
            // keeps the player's 30 until leaving applies it.
            Assert.Equal(100, WoodStacks.Value);
            Assert.Equal(0.93f, ModConfig.LabelWidth.Value);
            Assert.Contains("Stacks = 30", File.ReadAllText(ConfigFile));
            Object.Destroy(Game.instance.GetComponent<ConfigSync>());
            Assert.Equal(30, WoodStacks.Value);
            Assert.True(ModConfig.File.SaveOnConfigSet);
        }

        [Fact]
        public void ServerFileChange_IsPushedToEverybody()
        {
            // Without Connect this process acts as the server, so a reloaded edit is pushed to
            // every peer.
            EditFile(("3 - Wooden Drawers", "Stacks", "30"));
            FramesUntilReloaded(0);

            var push = ZRoutedRpc.instance.Sent.Last();
            Assert.Equal((ZRoutedRpc.Everybody, "arcade_drawers_config"), (push.Target, push.Method));
            Assert.Contains(("3 - Wooden Drawers/Stacks", "30"), Entries(push));
        }
    }
}
