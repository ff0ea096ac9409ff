/*
 * Loads the mod: binds the config, applies the Harmony patches found in its own assembly, and
 * watches the config file on disk. Watcher events only raise a volatile flag. Update consumes the
 * flag on the game thread: it reloads the file, resends the settings to players when this is the
 * server, puts any server values back over the file's values, then refreshes the drawer prefabs
 * and network. OnDestroy stops the watcher and removes the patches.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace ArcadeDrawers
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    [BepInDependency(BuildCategory.JotunnGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class ArcadeDrawersPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "arcade.valheim.arcadedrawers";
        public const string PluginName = "ArcadeDrawers";
        public const string PluginVersion = "1.0.4";

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private Harmony _harmony;
        private FileSystemWatcher _watcher;
        private volatile bool _configChanged;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);

            _harmony = new Harmony(PluginGuid);
            // Each type is patched on its own, so a failing patch class is logged while the other
            // classes still apply.
            foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(ArcadeDrawersPlugin).Assembly))
            {
                try { _harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception ex) { Log.LogError("Patch " + type.Name + " failed: " + ex.Message); }
            }

            WatchConfigFile();
            Log.LogInfo("ArcadeDrawers " + PluginVersion + " loaded.");
        }

        // Changes made to the config file while the game runs apply right away:
        // edit the file, save, and the drawers change.
        private void WatchConfigFile()
        {
            // The filters catch in-place saves as well as editors that save by creating or
            // renaming the file.
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(Config.ConfigFilePath),
                Path.GetFileName(Config.ConfigFilePath))
            {
                NotifyFilter = NotifyFilters.LastWrite
                             | NotifyFilters.FileName | NotifyFilters.Size,
                IncludeSubdirectories = false
            };
            // Several events from one save set the same flag, so they lead to a single reload on
            // the next frame.
            _watcher.Changed += (a, b) => { _configChanged = true; };
            _watcher.Created += (a, b) => { _configChanged = true; };
            _watcher.Renamed += (a, b) => { _configChanged = true; };
            _watcher.EnableRaisingEvents = true;
        }

        // The watcher runs on its own thread, so the reload happens here on
        // the game thread.
        private void Update()
        {
            if (!_configChanged)
            {
                return;
            }
            // The flag is cleared before reloading, so a save that lands during the reload queues
            // one more.
            _configChanged = false;
            try
            {
                Config.Reload();
                ConfigSync.ServerConfigChanged();
                // A server's settings are pushed over the file settings.
                ConfigSync.Reapply();
                Log.LogInfo(ConfigSync.Synced
                    ? "Config reloaded: the server's settings still apply, only your personal ones (fronts, keys) changed."
                    : "Config reloaded (drawer health changes on the next world load).");
                // This refresh runs last, once the values are final.
                DrawerPrefabs.TryFinalize();
                DrawerNetwork.Invalidate();
            }
            catch (IOException)
            {
                // Saved half-written, or a sync overwrote it: try the next frame.
                _configChanged = true;
            }
        }

        private void OnDestroy()
        {
            _watcher?.Dispose();
            _harmony?.UnpatchSelf();
        }
    }
}
