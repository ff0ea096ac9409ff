using System;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ArcadeDrawers
{
    // Without this class, each player reads the drawers health and capacity
    // from their own config file.
    //
    // This class copies the settings of the server over the ones of whoever
    // connects, without writing them to the player's file.
    //
    // What is personal stays personal: the local-only settings (drawer fronts
    // and keys).
    internal class ConfigSync : MonoBehaviour
    {
        private const string RpcRequest = "arcade_drawers_config_request";
        private const string RpcValues = "arcade_drawers_config";
        private const string LegacyRpcRequest = "velsavik_itemdrawers_config_request";
        private const string LegacyRpcValues = "velsavik_itemdrawers_config";
        private const float RequestInterval = 10f;
        private const int MaxRequests = 6;

        private static ConfigSync s_instance;

        /// <summary>
        /// True only on a client that has received values from the server; a server never stores
        /// them.
        /// </summary>
        internal static bool Synced => s_instance != null && s_instance._serverValues != null;

        private ZPackage _serverValues;
        /// <summary>
        /// First request goes out about three seconds after the network is up, then every ten
        /// seconds, six times at most: about a minute in all.
        /// </summary>
        private float _requestTimer = 3f;
        private int _requests;
        private bool _registered;

        private void Awake()
        {
            s_instance = this;
        }

        // Registers the RPCs and asks the server for its settings.
        private void Update()
        {
            if (ZRoutedRpc.instance == null || ZNet.instance == null)
            {
                return;
            }
            if (!_registered)
            {
                // Set before registering so a failure here is not retried every frame.
                _registered = true;
                ZRoutedRpc.instance.Register(RpcRequest, RPC_Request);
                ZRoutedRpc.instance.Register<ZPackage>(RpcValues, RPC_Values);
                // Servers that still use the old ID: keep compatibility.
                ZRoutedRpc.instance.Register(LegacyRpcRequest, RPC_Request);
                ZRoutedRpc.instance.Register<ZPackage>(LegacyRpcValues, RPC_Values);
            }

            // Stops asking once values arrived, after six tries, on the server itself, or while
            // there is no server connection.
            if (ZNet.instance.IsServer() || _serverValues != null || _requests >= MaxRequests
                || ZNet.instance.GetServerPeer() == null)
            {
                return;
            }

            _requestTimer -= Time.deltaTime;
            if (_requestTimer <= 0f)
            {
                _requestTimer = RequestInterval;
                _requests++;
                ZRoutedRpc.instance.InvokeRoutedRPC(RpcRequest);
                if (_requests == MaxRequests)
                {
                    ArcadeDrawersPlugin.Log.LogWarning(
                        "The server does not send its ArcadeDrawers settings (no mod there?): each player uses their own config file.");
                }
            }
        }

        private static void RPC_Request(long sender)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            // Replies only to the peer that asked, always under the new RPC name, even to a legacy
            // request.
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcValues, Pack());
        }

        // The server's config changed: send the values again, so the players
        // do not need to reconnect.
        internal static void ServerConfigChanged()
        {
            if (ZNet.instance != null && ZNet.instance.IsServer() && ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcValues, Pack());
            }
        }

        private static ZPackage Pack()
        {
            var package = new ZPackage();
            // Local-only keys are never sent; layout is a count, then section, key and serialized
            // value per entry.
            var values = ModConfig.File.Keys.Where(d => !ModConfig.IsLocalOnly(d)).ToList();
            package.Write(values.Count);
            foreach (ConfigDefinition key in values)
            {
                package.Write(key.Section);
                package.Write(key.Key);
                package.Write(ModConfig.File[key].GetSerializedValue());
            }
            return package;
        }

        private void RPC_Values(long sender, ZPackage package)
        {
            // The server uses its own file: it is just pushing.
            if (ZNet.instance == null || ZNet.instance.IsServer())
            {
                return;
            }
            // A copy of the bytes is kept so Reapply can read it again from the start after each
            // file reload.
            _serverValues = new ZPackage(package.GetArray());
            int applied = Apply(_serverValues);
            DrawerPrefabs.TryFinalize();
            DrawerNetwork.Invalidate();
            ArcadeDrawersPlugin.Log.LogInfo(
                "ArcadeDrawers settings received from the server: " + applied + " applied (your file is unchanged).");
        }

        // The config file reloaded: the server's settings keep having priority.
        internal static void Reapply()
        {
            if (Synced)
            {
                Apply(s_instance._serverValues);
            }
        }

        private static int Apply(ZPackage package)
        {
            package.SetPos(0);
            ConfigFile file = ModConfig.File;
            // Nothing is written only because a server value is set: the
            // player's file stays intact.
            file.SaveOnConfigSet = false;
            int applied = 0;
            try
            {
                int count = package.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    string section = package.ReadString();
                    string key = package.ReadString();
                    string value = package.ReadString();
                    // Keys this client does not know, or treats as local-only, are skipped and not
                    // counted.
                    ConfigDefinition definition = file.Keys.FirstOrDefault(d => d.Section == section && d.Key == key);
                    if (definition == null || ModConfig.IsLocalOnly(definition))
                    {
                        continue;
                    }
                    ConfigEntryBase entry = file[definition];
                    // Setting only changed values avoids firing change events for values that are
                    // already equal.
                    if (entry.GetSerializedValue() != value)
                    {
                        entry.SetSerializedValue(value);
                    }
                    applied++;
                }
            }
            catch (Exception e)
            {
                ArcadeDrawersPlugin.Log.LogWarning("ArcadeDrawers settings from the server not fully applied: " + e.Message);
            }
            return applied; // SaveOnConfigSet goes back to true in OnDestroy
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
            if (_serverValues != null)
            {
                _serverValues = null;
                ModConfig.File.SaveOnConfigSet = true;
                // Reloading from disk replaces the server values that were never saved to the
                // player's file; the local-only settings keep what the player set meanwhile, and
                // setting them again saves them.
                var local = ModConfig.File.Keys.Where(ModConfig.IsLocalOnly)
                    .ToDictionary(d => d, d => ModConfig.File[d].GetSerializedValue());
                ModConfig.File.Reload();
                foreach (var pair in local)
                {
                    ModConfig.File[pair.Key].SetSerializedValue(pair.Value);
                }
                DrawerPrefabs.TryFinalize();
                DrawerNetwork.Invalidate();
                ArcadeDrawersPlugin.Log.LogInfo("Left the server: ArcadeDrawers uses your own settings again.");
            }
        }
    }
}
