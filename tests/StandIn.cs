/*
 * Every helper changes state that the whole test process shares: the ProgramFiles variable, the
 * BnWinPath app setting and the NLog configuration. Whatever one test sets this way is what the
 * next test starts with.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Backend.Tests
{
    /// <summary>
    /// Points the run at the stand-in installation that the build lays out in stubs/bin, builds a
    /// service's container as its Program does, and catches what is logged.
    /// </summary>
    internal static class StandIn
    {
        public static string RepositoryRoot
        {
            get
            {
                // Walks up from the test output folder until a folder holds Backend.slnx, and uses
                // that folder as the root.
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Backend.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string ProgramFiles => Path.Combine(RepositoryRoot, "stubs", "bin", "ProgramFiles");

        public static string BnWinPath => Path.Combine(ProgramFiles, "BnWin");

        public static IContainer BuildServiceContainer(Assembly serviceAssembly, string bnWinPath = "")
        {
            // The ProgramFiles variable and the BnWinPath setting are set before BuildContainer
            // runs, so everything it reads while building sees them; an empty bnWinPath is the
            // default.
            Environment.SetEnvironmentVariable("ProgramFiles", ProgramFiles);
            TestConfig.SetAppSetting("BnWinPath", bnWinPath);
            // Exactly one type named Program must exist in the assembly, and BuildContainer must
            // be a non-public static method with no parameters, or the lookup and Invoke fail.
            var program = serviceAssembly.GetTypes().Single(t => t.Name == "Program");
            return (IContainer)program.GetMethod("BuildContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        public static IContainer BuildRemindContainer(string bnWinPath = "") => BuildServiceContainer(typeof(bnNetRemindService.TextKonstanten).Assembly, bnWinPath);

        public static MemoryTarget CatchLog()
        {
            // The layout gives lines such as "Info|AlvedorRemindService|…", which tests match by
            // prefix. Assigning LogManager.Configuration replaces all earlier targets, so only the
            // newest captured target receives log lines.
            var memory = new MemoryTarget { Layout = "${level}|${logger}|${message}" };
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(memory);
            LogManager.Configuration = configuration;
            return memory;
        }
    }
}
