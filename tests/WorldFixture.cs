using System;
using System.IO;
using System.Linq;
using ArcadeDrawers.Example;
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

        public virtual void Dispose()
        {
            World.Stop();
            try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
        }
    }
}
