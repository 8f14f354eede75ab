using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Configuration;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Changes the test run's own appSettings, which the settings classes read through
    /// ConfigurationManager, and a ProgramFiles folder of its own for the installation files.
    /// </summary>
    internal static class TestConfig
    {
        /// <summary>
        /// Writes the value into the test run's config file (null removes the key) and reloads it.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            var file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var document = XDocument.Load(file);
            var appSettings = document.Root.Element("appSettings");
            appSettings.Elements("add").Where(e => (string)e.Attribute("key") == key).Remove();
            if (value != null)
                appSettings.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
            document.Save(file);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection does nothing: drop its cached configuration so the file is read anew.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            configSystem?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(configSystem, null);
        }

        public static string NewTempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public static string NewProgramFiles()
        {
            var programFiles = NewTempDir();
            Directory.CreateDirectory(Path.Combine(programFiles, "bnwinlocal"));
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            return programFiles;
        }
    }
}
