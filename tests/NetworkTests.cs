/*
 * Checks the mod handshake between peers. Players are joined with peer ids, the clock is advanced
 * a second at a time, and hello messages are delivered as if they came from those peers. A peer
 * that never says hello is warned about after 20 seconds, and a peer that reports another version
 * is warned about too. Each warning must land once in chat and once in the log.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Log = BepInEx.Logging.ManualLogSource;

namespace ArcadeDrawers.Tests
{
    public class NetworkTests : WorldTest
    {
        /// <summary>
        /// Peer ids: Join uses each one as the player's character ZDOID, and Deliver sends hellos
        /// from the same id.
        /// </summary>
        private const long Silent = 5L, Older = 6L;

        private static void Join(long id, string name) =>
            ZNet.instance.m_players.Add(new ZNet.PlayerInfo { m_name = name, m_characterID = new ZDOID(id, 1) });

        private static void Seconds(int seconds)
        {
            for (int i = 0; i < seconds; i++) StandIn.Step(1f);
        }

        [Fact]
        public void SilentPeer_IsWarnedOnceAfter20Seconds_AHelloCountsAsHavingTheMod()
        {
            Join(Silent, "Bjorn");
            Join(Older, "Astrid");
            Seconds(1);
            ZRoutedRpc.instance.Deliver(Older, "arcade_drawers_hello", "1.0.3");
            Seconds(30);

            // The plug-in's own hello goes to everybody and carries its version.
            Assert.Contains(ZRoutedRpc.instance.Sent, r => r.Target == ZRoutedRpc.Everybody
                && r.Method == "arcade_drawers_hello" && (string)r.Args[0] == ArcadeDrawersPlugin.PluginVersion);
            const string silent = "[ItemDrawers] Bjorn does not have ArcadeDrawers: they cannot see the drawers.";
            const string older = "[ItemDrawers] Astrid has ArcadeDrawers 1.0.3 instead of 1.0.4: the drawers may not work right near them.";
            // Exactly these two lines are expected, with the version warning first.
            Assert.Equal(new[] { older, silent }, Chat.instance.Lines);
            // Single rather than Contains: thirty seconds of stepping must not repeat a warning.
            Assert.Single(Log.Lines, "[Warning:ArcadeDrawers] " + silent);
            Assert.Single(Log.Lines, "[Warning:ArcadeDrawers] " + older);
            Assert.True(ModNetwork.HasMod(Older));
            Assert.False(ModNetwork.HasMod(Silent));
        }

        [Fact]
        public void PeerThatSaysHelloInTime_IsNotWarned()
        {
            Join(Silent, "Bjorn");
            // Fifteen seconds is inside the 20-second window, so a matching hello now clears the
            // peer.
            Seconds(15);
            ZRoutedRpc.instance.Deliver(Silent, "arcade_drawers_hello", ArcadeDrawersPlugin.PluginVersion);
            Seconds(30);

            Assert.Empty(Chat.instance.Lines);
            Assert.True(ModNetwork.HasMod(Silent));
        }
    }
}
