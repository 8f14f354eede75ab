/*
 * Makes sure the .NET runtime that an executable targets is present on the machine, running
 * external command-line tools as child processes. InstallRequiredRuntime reads the framework name
 * and version from the executable's runtimeconfig.json. If the dotnet CLI is missing, it installs
 * it through winget. It then lists the installed runtimes and runs a runtime install only when
 * none of the same type and major version is new enough. Failures surface as exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alvedor.ServiceInstaller
{
    internal class dotnetHelper
    {
        /// <summary>
        /// Treats a config file as belonging to a .NET Core app when an Appsettings.json sits in
        /// the same folder.
        /// </summary>
        public bool IsDotNetCoreApp(string configFile)
        {
            var appsettings = Path.Combine(Path.GetDirectoryName(configFile), "Appsettings.json");
            return File.Exists(appsettings);
        }

        public void InstallRequiredRuntime(string pathToExe)
        {
            var requiredRuntime = GetRequiredRuntime(pathToExe);
            if (!IsDotNetInstalled())
            {
                if (!IsWinGetInstalled())
                {
                    throw new Exception($"Dotnet is not installed and winget is not installed. Please install dotnet runtime {requiredRuntime.Item1} {requiredRuntime.Item2} or winget manually and restart this installer");
                }
                // Waits for winget's install, so the runtime check below finds the dotnet CLI.
                InstallDotNetPerWinGet();
            }

            // Any installed runtime of the same type and major version with an equal or higher
            // version counts, e.g. 6.0.5 satisfies 6.0.0, 7.0.0 does not.
            if (!IsRequiredRuntimeInstalled(requiredRuntime))
                InstallDotNetRuntime(requiredRuntime.Item1, requiredRuntime.Item2);
        }

        /// <summary>
        /// Starting a program that cannot be found throws Win32Exception, which counts as not
        /// installed. Otherwise any output from "winget --version" counts as installed.
        /// </summary>
        private bool IsWinGetInstalled()
        {
            using var process = new Process
            {
                StartInfo =
                {
                    RedirectStandardOutput = true, FileName = "winget", Arguments = "--version",
                    UseShellExecute = false
                }
            };

            try
            {
                process.Start();
            }
            catch (Win32Exception)
            {
                return false;
            }
            // The output is read to its end before waiting, so a child that fills the redirected
            // pipe cannot block. After that the wait is capped at one second.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(1000);

            return !string.IsNullOrEmpty(output);
        }

        private void InstallDotNetPerWinGet()
        {
            using var process = new Process
            {
                StartInfo =
                {
                    RedirectStandardOutput = false, FileName = "cmd",
                    Arguments = "/c winget install --id Microsoft.dotnet --accept-package-agreements ",
                    UseShellExecute = false
                }
            };

            // Output is not redirected and the wait has no timeout, so winget's progress shows in
            // the console and the installer blocks until winget finishes.
            process.Start();
            process.WaitForExit();
        }

        private void InstallDotNetRuntime(Version version, RuntimeType runtimeType)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    RedirectStandardOutput = true, FileName = "dotnet", Arguments = string.Format("install --runtime {0} {1}", runtimeType.GetDescription(), version), UseShellExecute = false
                }
            };

            // The runtime type is passed as its Description and the version in Version's dotted
            // form, for example "install --runtime <description> 6.0.5".
            process.Start();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(15000);
            // Any occurrence of "error" or "exception" in the output, in any letter case, counts
            // as failure, and the full output is thrown as the message.
            if (output.ToLower().Contains("error") || output.ToLower().Contains("exception"))
                throw new Exception(output);
        }

        private bool IsRequiredRuntimeInstalled(Tuple<Version, RuntimeType> requiredRuntime)
        {
            var dotNetCliVersions = GetDotNetCliRuntimeVersions(requiredRuntime.Item2);
            return dotNetCliVersions.Any(v => v.Major == requiredRuntime.Item1.Major && v >= requiredRuntime.Item1);
        }

        /// <summary>
        /// Uses the same probe as for winget: a missing dotnet executable or empty "--version"
        /// output means the CLI is absent.
        /// </summary>
        private bool IsDotNetInstalled()
        {
            using var process = new Process { StartInfo = { RedirectStandardOutput = true, FileName = "dotnet", Arguments = "--version", UseShellExecute = false } };
            try
            {
                process.Start();
            }
            catch (Win32Exception)
            {
                return false;
            }
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(1000);

            return !String.IsNullOrEmpty(output);
        }

        private List<Version> GetDotNetCliRuntimeVersions(RuntimeType runtimeType)
        {
            using var process = new Process { StartInfo = { RedirectStandardOutput = true, FileName = "dotnet", Arguments = "--list-runtimes", UseShellExecute = false } };
            process.Start();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(15000);

            var versions = new List<Version>();
            foreach (var line in output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A line is kept when it contains the runtime type's Description, which is the
                // same framework name used in runtimeconfig.json.
                if (!line.Contains(runtimeType.GetDescription()))
                {
                    continue;
                }

                // "dotnet --list-runtimes" prints one line per runtime in the form
                // "Microsoft.NETCore.App 6.0.5 [folder]", so the second space-separated field is
                // the version.
                var lineVersion = line.Split(' ')[1];
                // A preview suffix such as "-rc.1" of "7.0.0-rc.1" is left out, since Version.Parse
                // throws on it.
                versions.Add(Version.Parse(lineVersion.Split('-')[0]));
            }

            return versions;
        }

        private Tuple<Version, RuntimeType> GetRequiredRuntime(string pathToExe)
        {
            // Expects runtimeOptions.framework with both a name and a version. JsonDocument's
            // GetProperty throws KeyNotFoundException when either is absent.
            var filename = GetRuntimeConfigJsonPath(pathToExe);
            var json = File.ReadAllText(filename);
            var jsonDocument = JsonDocument.Parse(json);
            var runtimeOptions = jsonDocument.RootElement.GetProperty("runtimeOptions");
            var framework = runtimeOptions.GetProperty("framework");
            var name = framework.GetProperty("name").GetString();
            var runtimetype = GetRuntime(name);
            var version = framework.GetProperty("version").GetString();
            
            return new Tuple<Version, RuntimeType>(Version.Parse(version), runtimetype);
        }

        /// <summary>
        /// For example, "C:\svc\Foo.exe" gives "C:\svc\Foo.runtimeconfig.json".
        /// </summary>
        private static string GetRuntimeConfigJsonPath(string pathToExe)
        {
            return Path.Combine(Path.GetDirectoryName(pathToExe), Path.GetFileNameWithoutExtension(pathToExe) + ".runtimeconfig.json");
        }

        private RuntimeType GetRuntime(string description)
        {
            // The member whose Description is the given framework name, e.g. "Microsoft.NETCore.App";
            // an unknown name throws.
            return Enum.GetValues(typeof(RuntimeType)).Cast<RuntimeType>().First(r => r.GetDescription() == description);
        }
    }
}
