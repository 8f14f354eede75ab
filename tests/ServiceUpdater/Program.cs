using System;
using System.IO;

namespace ServiceUpdater
{
    /// <summary>
    /// Test updater: leaves a trace, the UpdaterConfiguration.json it was started with, in its folder.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(folder, "UpdaterTrace.txt"), File.ReadAllText(Path.Combine(folder, "UpdaterConfiguration.json")));
        }
    }
}
