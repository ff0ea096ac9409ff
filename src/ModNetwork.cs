/*
 * Tracks which other players run this mod and in which version. Each client broadcasts its version
 * over a routed RPC, and incoming announcements fill a static map keyed by sender id. Every
 * CheckInterval seconds, Update announces again if it has not yet announced or if a player id it
 * did not know appears. It warns once per player about a differing version, or about silence
 * lasting longer than WarnAfter seconds after that player was first seen. Ready and HasMod expose
 * this map to other code, with a grace period before absence means anything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Checks that the other players in the world have the mod, in the same version.
    /// Each player announces to everyone else when they connect (and again whenever a new player shows up).
    /// Nobody tells anyone that they DON'T have it: a player who stays silent for a while gets a warning.
    /// </summary>
    internal class ModNetwork : MonoBehaviour
    {
        private const string RpcHello = "arcade_drawers_hello";
        private const float CheckInterval = 2f;
        private const float HelloGracePeriod = 8f;
        private const float WarnAfter = 20f;

        private float _timer;
        private bool _helloSent;

        private readonly HashSet<long> _knownPlayers = new HashSet<long>();
        private readonly Dictionary<long, float> _firstSeen = new Dictionary<long, float>();
        private readonly HashSet<long> _warned = new HashSet<long>();

        /// <summary>
        /// Static, so the versions heard outlive any one component; Start clears the map for each
        /// new session.
        /// </summary>
        private static readonly Dictionary<long, string> Versions = new Dictionary<long, string>();
        /// <summary>
        /// float.MaxValue keeps Ready false, since Time.time minus it is negative, until Update
        /// first finds the world ready.
        /// </summary>
        private static float _readySince = float.MaxValue;

        /// <summary>True once the local player has been in the world long enough for the others' announcements to have arrived.</summary>
        internal static bool Ready { get { return Time.time - _readySince > HelloGracePeriod; } }

        internal static bool HasMod(long peer)
        {
            // The local session always counts as having the mod, even though its own announcements
            // are never stored.
            return peer == ZDOMan.GetSessionID() || Versions.ContainsKey(peer);
        }

        private void Start()
        {
            Versions.Clear();
            _readySince = float.MaxValue;

            if (ZRoutedRpc.instance == null)
            {
                ArcadeDrawersPlugin.Log.LogError("ZRoutedRpc not available: mod detection between players will not work.");
                return;
            }
            ZRoutedRpc.instance.Register<string>(RpcHello, RPC_Hello);
        }

        private void Update()
        {
            // Throttles the checks. _timer starts at 0, so the very first Update checks right
            // away, and later ones check every 2 s.
            _timer -= Time.deltaTime;
            if (_timer > 0f) return;
            _timer = CheckInterval;

            if (ZNet.instance == null || ZRoutedRpc.instance == null || Player.m_localPlayer == null) return;
            if (_readySince == float.MaxValue) _readySince = Time.time;

            long self = ZDOMan.GetSessionID();
            // Ids of 0 and the local id are dropped, so "others" holds only real remote players.
            List<long> others = ZNet.instance.GetPlayerList().Select(p => p.m_characterID.UserID).Where(id => id != 0L && id != self).ToList();

            // Target 0L routes to everyone. Announcing again when a new id shows up lets a late
            // joiner, who missed the earlier hellos, learn this client's version.
            if (!_helloSent || others.Any(id => !_knownPlayers.Contains(id)))
            {
                _helloSent = true;
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcHello, ArcadeDrawersPlugin.PluginVersion);
            }
            // The known set is replaced each check, so a player who leaves and then rejoins counts
            // as new and triggers another announcement.
            _knownPlayers.Clear();
            _knownPlayers.UnionWith(others);

            foreach (long id in others)
            {
                // A warned id is never cleared, so each player produces at most one warning per
                // component.
                if (_warned.Contains(id)) continue;

                string theirs;
                if (Versions.TryGetValue(id, out theirs))
                {
                    if (theirs != ArcadeDrawersPlugin.PluginVersion)
                    {
                        Warn(id, "has ArcadeDrawers " + theirs + " instead of " + ArcadeDrawersPlugin.PluginVersion + ": the drawers may not work right near them.");
                    }
                    continue;
                }

                float seen;
                // The first sighting only records the time. The missing-mod warning comes after 20
                // s of silence counted from that moment.
                if (!_firstSeen.TryGetValue(id, out seen)) { _firstSeen[id] = Time.time; continue; }
                if (Time.time - seen > WarnAfter)
                {
                    Warn(id, "does not have ArcadeDrawers: they cannot see the drawers.");
                }
            }
        }

        private static void RPC_Hello(long sender, string version)
        {
            // Announcements from the local session are ignored, so Versions only ever holds remote
            // peers.
            if (sender == ZDOMan.GetSessionID()) return;
            if (!Versions.ContainsKey(sender))
            {
                ArcadeDrawersPlugin.Log.LogInfo("Peer " + sender + " has ArcadeDrawers " + version + ".");
            }
            Versions[sender] = version;
        }

        private void Warn(long id, string problem)
        {
            _warned.Add(id);
            ZNet.PlayerInfo player = ZNet.instance.GetPlayerList().FirstOrDefault(p => p.m_characterID.UserID == id);
            // A null name falls back to "Player " followed by the id.
            string name = player.m_name ?? ("Player " + id);
            string text = "[ItemDrawers] " + name + " " + problem;
            ArcadeDrawersPlugin.Log.LogWarning(text);
            if (Chat.instance != null) Chat.instance.AddString(text);
        }
    }
}
