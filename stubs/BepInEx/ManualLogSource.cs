// Stand-in for the BepInEx loader's logging (BepInEx.Logging): a named source that writes to the console.
// Not the real loader; every line is also kept in ManualLogSource.Lines for the host to read.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // Everything logged by any source, oldest first, as "[Level:Source] message". The host reads and clears it.
        public static readonly List<string> Lines = new List<string>();

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            string line = "[" + level + ":" + SourceName + "] " + data;
            lock (Lines)
            {
                Lines.Add(line);
            }
            Console.Out.WriteLine(line);
        }
    }
}
