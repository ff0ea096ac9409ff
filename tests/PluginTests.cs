/*
 * Checks that loading the plug-in applies every Harmony patch class and writes a default config.
 * Destroying the plug-in must remove all its patches and stop it reacting to edits of the config
 * file.
 */
using System;
using System.IO;
using System.Linq;
using ArcadeDrawers.Example;
using HarmonyLib;
using Xunit;

namespace ArcadeDrawers.Tests
{
    public class PluginTests : WorldTest
    {
        /// <summary>
        /// Every type in the plug-in assembly that carries HarmonyPatch directly, not through
        /// inheritance.
        /// </summary>
        private static Type[] PatchClasses() => typeof(ArcadeDrawersPlugin).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0).ToArray();

        /// <summary>
        /// Declaring types of every prefix, postfix and finalizer registered under the plug-in's
        /// GUID. Comparing this with the marked classes shows whether any class went unapplied.
        /// </summary>
        private static Type[] AppliedPatchClasses() => Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Finalizers))
            .Where(p => p.owner == ArcadeDrawersPlugin.PluginGuid)
            .Select(p => p.PatchMethod.DeclaringType).Distinct().ToArray();

        [Fact]
        public void Load_AppliesEveryPatchClass_AndWritesTheDefaults()
        {
            Assert.Contains("[Info:ArcadeDrawers] ArcadeDrawers 1.0.4 loaded.", BepInEx.Logging.ManualLogSource.Lines);
            Assert.DoesNotContain(BepInEx.Logging.ManualLogSource.Lines, l => l.Contains("failed"));
            Assert.Equal(PatchClasses().OrderBy(t => t.Name), AppliedPatchClasses().OrderBy(t => t.Name));

            string text = File.ReadAllText(ConfigFile);
            // The config sections carry the numbers 0 to 8 in their headers.
            for (int i = 0; i <= 8; i++)
                Assert.Contains("[" + i + " - ", text);
            Assert.Contains("ProtectRareWood = true", text);
        }

        [Fact]
        public void Unload_RemovesEveryPatch_AndStopsTheFileWatcher()
        {
            var plugin = World.Plugin;
            UnityEngine.Object.Destroy(plugin.gameObject);

            Assert.Empty(AppliedPatchClasses());
            Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNetScene), "Awake")).Owners);

            // Touches the config file, then waits long enough that a watcher still running would
            // have set the flag.
            File.AppendAllText(ConfigFile, Environment.NewLine);
            System.Threading.Thread.Sleep(300);
            Assert.False(Traverse.Create(plugin).Field<bool>("_configChanged").Value);
        }
    }
}
