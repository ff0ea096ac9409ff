using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers
{
    /// <summary>
    /// Checks every two seconds whether each of the other players also has this mod, in the
    /// same version, and warns in the chat about those who don't.
    /// </summary>
    internal class ModNetwork : MonoBehaviour
    {
        private const string RpcHello = "arcade_drawers_hello";
        private const float CheckInterval = 2f;
        private const float HelloGracePeriod = 8f;
        private const float WarnAfter = 20f;

        private static readonly Dictionary<long, string> Versions = new Dictionary<long, string>();
        /// <summary>
        /// MaxValue means that no login has been seen yet, so Ready stays false until Update sets
        /// the real time.
        /// </summary>
        private static float _readySince = float.MaxValue;

        private readonly HashSet<long> _knownPlayers = new HashSet<long>();
        private readonly Dictionary<long, float> _firstSeen = new Dictionary<long, float>();
        private readonly HashSet<long> _warned = new HashSet<long>();
        private float _timer;
        private bool _helloSent;

        /// <summary>True once a moment has passed since login, so the other players have had time to say hello.</summary>
        internal static bool Ready
        {
            // With a start of MaxValue the difference is hugely negative, so this is false before
            // login. After login it turns true 8 seconds later.
            get { return Time.time - _readySince > HelloGracePeriod; }
        }

        internal static bool HasMod(long peer)
        {
            // The local session always counts as having the mod. Other players count only after
            // their hello has arrived.
            return peer == ZDOMan.GetSessionID() || Versions.ContainsKey(peer);
        }

        private void Start()
        {
            // The version table is static and outlives this component, so it is emptied for each
            // new session.
            Versions.Clear();
            _readySince = float.MaxValue;
            if (ZRoutedRpc.instance == null)
            {
                ArcadeDrawersPlugin.Log.LogError("ZRoutedRpc not available: mod detection between players will not work.");
                return;
            }
            // Without this registration, hellos from other players would go unheard.
            ZRoutedRpc.instance.Register<string>(RpcHello, RPC_Hello);
        }

        private void Update()
        {
            // The check runs at most once every CheckInterval seconds, not every frame.
            _timer -= Time.deltaTime;
            if (_timer > 0f)
            {
                return;
            }
            _timer = CheckInterval;

            // The timer still resets, so a missing game part is checked again two seconds later.
            if (ZNet.instance == null || ZRoutedRpc.instance == null || Player.m_localPlayer == null)
            {
                return;
            }
            if (_readySince == float.MaxValue)
            {
                _readySince = Time.time;
            }

            var me = ZDOMan.GetSessionID();
            var players = new List<ZNet.PlayerInfo>(ZNet.instance.GetPlayerList());
            // Entries with id 0 and the local player are left out.
            var others = players.Select(p => p.m_characterID.UserID).Where(id => id != 0 && id != me).ToList();
            var newcomer = others.Any(id => !_knownPlayers.Contains(id));
            // The hello is sent again whenever someone new appears, so players who join late also
            // learn this player's version.
            if (!_helloSent || newcomer)
            {
                _helloSent = true;
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcHello, "1.0.4");
            }
            _knownPlayers.Clear();
            _knownPlayers.UnionWith(others);

            // Each player is warned at most once.
            foreach (var id in others)
            {
                if (_warned.Contains(id))
                {
                    continue;
                }
                string version;
                if (Versions.TryGetValue(id, out version))
                {
                    if (version != "1.0.4")
                    {
                        Warn(id, "has ArcadeDrawers " + version + " instead of 1.0.4: the drawers may not work right near them.");
                    }
                    continue;
                }
                float first;
                // The first sighting only starts the clock, so a player gets WarnAfter (20)
                // seconds to send a hello before being reported as missing the mod.
                if (!_firstSeen.TryGetValue(id, out first))
                {
                    _firstSeen[id] = Time.time;
                    continue;
                }
                if (Time.time - first > WarnAfter)
                {
                    Warn(id, "does not have ArcadeDrawers: they cannot see the drawers.");
                }
            }
        }

        private static void RPC_Hello(long sender, string version)
        {
            if (sender == ZDOMan.GetSessionID())
            {
                return;
            }
            // The log line is written only for the first hello from a peer, but a later version
            // replaces the stored one.
            if (!Versions.ContainsKey(sender))
            {
                ArcadeDrawersPlugin.Log.LogInfo("Peer " + sender + " has ArcadeDrawers " + version + ".");
            }
            Versions[sender] = version;
        }

        private void Warn(long id, string problem)
        {
            _warned.Add(id);
            // If no player matches, the default entry has a null name, and the id is used instead.
            string name = ZNet.instance.GetPlayerList().FirstOrDefault(p => p.m_characterID.UserID == id).m_name
                          ?? ("Player " + id);
            var line = "[ItemDrawers] " + name + " " + problem;
            ArcadeDrawersPlugin.Log.LogWarning(line);
            if (Chat.instance != null)
            {
                Chat.instance.AddString(line);
            }
        }
    }
}
