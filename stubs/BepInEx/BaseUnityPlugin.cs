// Stand-in for the BepInEx loader (BepInEx): the plug-in base class, its attributes and the config folder.
// Not the real loader; just enough for the plug-in to start and keep its settings.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ManualLogSource _logger;
        private ConfigFile _config;

        // Created on first use from the class's [BepInPlugin], so they exist however the component was made.
        protected ManualLogSource Logger => _logger ??= new ManualLogSource(PluginInfo.Name);

        public ConfigFile Config => _config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, PluginInfo.GUID + ".cfg"), false);

        private BepInPlugin PluginInfo
        {
            get
            {
                object[] found = GetType().GetCustomAttributes(typeof(BepInPlugin), true);
                if (found.Length == 0)
                {
                    throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute.");
                }
                return (BepInPlugin)found[0];
            }
        }
    }

    public static class Paths
    {
        private static string _configPath;

        // The folder of the .cfg files; ConfigFile creates it when missing.
        public static string ConfigPath
        {
            get => _configPath ??= Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            set => _configPath = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { ProcessName = processName; }

        public string ProcessName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = guid;
            Flags = flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }
}
