/*
 * Exercises the service installer on a Unix-like host: a package zip is built from the test
 * output, unpacked, its exe config is edited, and the files are copied into a per-instance folder
 * and registered through whatever `sc` command comes first on PATH. Further tests cover how sc
 * failure text becomes an exception, the XML and JSON settings editors, and how dotnetHelper finds
 * and installs the runtime a service needs. The tests steer the code under test only through
 * process-wide environment variables (PATH, ProgramFiles, SC_SERVICES_FILE), so those must be set
 * before the helpers are constructed, and they stay set for later tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Alvedor.ServiceInstaller;
using Alvedor.ServiceInstaller.ServiceConfiguration;
using ALVEDOR.Logging;
using Xunit;

namespace Backend.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// One logger for every test; the string is the NLog logger name that the installer's
        /// output is written under.
        /// </summary>
        private static readonly NLogBasedLogger Logger = new NLogBasedLogger("Alvedor.ServiceInstaller");

        /// <summary>
        /// Puts the stubs/sc folder first on PATH so the `sc` command resolves there, and points
        /// SC_SERVICES_FILE at a file in a new temp folder, returning that path so a test can read
        /// the tab-separated records that sc calls leave. The change to PATH is never undone.
        /// </summary>
        private static string UseScStandIn()
        {
            var scDir = Path.Combine(StandIn.RepositoryRoot, "stubs", "sc");
            // The StartsWith check keeps repeated calls from stacking the same folder onto PATH
            // again and again.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(scDir))
                Environment.SetEnvironmentVariable("PATH", scDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // A new temp folder on every call means the records start empty, which the install
            // test relies on when it expects exactly one record.
            var services = Path.Combine(TestConfig.NewTempDir(), "sc-services.tsv");
            Environment.SetEnvironmentVariable("SC_SERVICES_FILE", services);
            return services;
        }

        [Fact]
        public void Install_UnpacksEditsCopiesAndCreatesTheService()
        {
            // Builds the installation source: three files from the test output folder are copied
            // into an empty folder, which is then zipped as bnNetRemindService.zip beside the test
            // binaries, where DetectInstallationSourcePackage finds it.
            var package = TestConfig.NewTempDir();
            foreach (var file in new[] { "bnNetRemindService.exe", "bnNetRemindService.exe.config", "NLog.config" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(package, file));
            var zip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bnNetRemindService.zip");
            // ZipFile.CreateFromDirectory throws when the target file exists, so the zip from an
            // earlier run is removed first; File.Delete does nothing if there is none.
            File.Delete(zip);
            ZipFile.CreateFromDirectory(package, zip);
            Environment.SetEnvironmentVariable("ProgramFiles", TestConfig.NewTempDir());
            var services = UseScStandIn();

            // Three entries are picked by their type with Single, which throws if an entry type is
            // absent or appears twice; their InitialValue becomes the name, display name and
            // description that are written to the config and passed to sc.
            var configuration = new ServiceConfigurationHelper().Read();
            configuration.ConfigurationEntries.Single(e => e.Type == typeof(ServiceName)).InitialValue = "AlvedorRemindService_042";
            configuration.ConfigurationEntries.Single(e => e.Type == typeof(ServiceDisplayName)).InitialValue = "ALVEDOR Remind Service (042)";
            configuration.ConfigurationEntries.Single(e => e.Type == typeof(ServiceDescription)).InitialValue = "Erinnerungen (042)";
            string tempDir, servicePath;
            // Disposing the files helper removes its TempDir, so the path is captured inside the
            // block and checked afterwards.
            using (var filesHelper = new ServiceFilesHelper(Logger, configuration.ServiceExeFileName))
            {
                // Order matters: the package must be detected before it is unzipped, and only the
                // unzip sets TempDir and ConfigFilePath, which everything after reads.
                filesHelper.DetectInstallationSourcePackage();
                filesHelper.UnzipFilesToTempDir();
                tempDir = filesHelper.TempDir;
                // The unpacked config must not be taken for a .NET Core app; that is the case in
                // which the XML exe.config is edited through ExeConfigHelper.
                Assert.False(new dotnetHelper().IsDotNetCoreApp(filesHelper.ConfigFilePath));

                var config = new ExeConfigHelper(filesHelper.ConfigFilePath);
                // Every entry whose property name starts with "Service" is written with its
                // InitialValue, and JobIntervalSeconds with "120". Save runs before CopyFiles, and
                // the assertions after the block read these values from the copied config, so
                // saving later would not reach the installed files.
                foreach (var entry in configuration.ConfigurationEntries.Where(e => e.ConfigPropertyName.StartsWith("Service")))
                    config.SetAppSettingsEntry(entry, entry.InitialValue);
                config.SetAppSettingsEntry(configuration.ConfigurationEntries.Single(e => e.ConfigPropertyName == "JobIntervalSeconds"), "120");
                config.Save();

                // The instance id "042" appears twice, as a suffix on the target folder and as the
                // Installer's instance argument.
                servicePath = filesHelper.ServiceRootPath + "_042";
                var installer = new Installer(filesHelper, servicePath, Logger, false, "042", configuration);
                // Existing service and files go first, then the copy, then the registration, which
                // points sc at the exe inside servicePath.
                installer.RemoveExistingService();
                installer.RemoveExistingFiles();
                installer.CopyFiles();
                installer.InstallService(false);
            }

            Assert.False(Directory.Exists(tempDir));
            var installedConfig = File.ReadAllText(Path.Combine(servicePath, "bnNetRemindService.exe.config"));
            Assert.Contains("<add key=\"JobIntervalSeconds\" value=\"120\" />", installedConfig);
            Assert.Contains("<add key=\"ServiceName\" value=\"AlvedorRemindService_042\" />", installedConfig);
            // The installed instance resolves back to its service name from the exe name and the
            // id; an id that was never installed ("043") yields null.
            Assert.Equal("AlvedorRemindService_042", ServiceNameResolver.ResolveServiceName("bnNetRemindService.exe", "042"));
            Assert.Null(ServiceNameResolver.ResolveServiceName("bnNetRemindService.exe", "043"));

            // Single asserts that sc was called to create exactly one service. Its first five
            // tab-separated fields are name, binary path, display name, start type and
            // description; Take(5) ignores any fields after them.
            var record = File.ReadAllLines(services).Single().Split('\t');
            Assert.Equal(new[] { "AlvedorRemindService_042", Path.Combine(servicePath, "bnNetRemindService.exe"), "ALVEDOR Remind Service (042)", "delayed-auto", "Erinnerungen (042)" }, record.Take(5));
        }

        [Fact]
        public void ScCommandHelper_FailureInScOutputIsThrown()
        {
            // An `sc` script that only prints a FAILED line is put first on PATH.
            // InstallWindowsService has to raise an exception carrying that text even though
            // nothing else signals failure. The script needs chmod, so this runs on Unix-like
            // hosts only.
            var fakeSc = TestConfig.NewTempDir();
            File.WriteAllText(Path.Combine(fakeSc, "sc"), "#!/bin/sh\necho '[SC] CreateService FAILED with error 1072: marked for deletion'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(fakeSc, "sc")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", fakeSc + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("ProgramFiles", TestConfig.NewTempDir());
            try
            {
                var configuration = new ServiceConfigurationHelper().Read();
                // Assert.Throws<Exception> passes only for exactly System.Exception, not for a
                // subclass.
                var e = Assert.Throws<Exception>(() => new ScCommandHelper("bnNetRemindService.exe", "", Logger).InstallWindowsService("/x/bnNetRemindService.exe", configuration, false));
                Assert.Contains("FAILED with error 1072", e.Message);
            }
            finally
            {
                // PATH is restored in finally so the always-failing sc does not shadow the
                // stubs/sc one in later tests.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // sc's answer to a service that exists already names no error
            UseScStandIn();
            // The same helper and configuration install twice under one service name. The first
            // call is recorded in the new services file, and the second, with a different binary
            // path, fails with "FAILED 1073" in the exception message.
            var sc = new ScCommandHelper("bnNetRemindService.exe", "", Logger);
            sc.InstallWindowsService("/x/bnNetRemindService.exe", new ServiceConfigurationHelper().Read(), false);
            Assert.Contains("FAILED 1073", Assert.Throws<Exception>(() => sc.InstallWindowsService("/y/bnNetRemindService.exe", new ServiceConfigurationHelper().Read(), false)).Message);
        }

        [Fact]
        public void ExeConfigHelper_ReadsSetsRemovesAndSaves()
        {
            // The XML comment inside appSettings comes before the add element, and lookup still
            // finds it. The key is matched regardless of case ("bnwinpath" finds "BnWinPath"), a
            // missing key reads as null, setting null removes the key, and the integer 60 is
            // stored and read back as the string "60".
            var file = Path.Combine(TestConfig.NewTempDir(), "svc.exe.config");
            File.WriteAllText(file, "<configuration><appSettings><!-- c --><add key=\"BnWinPath\" value=\"old\" /></appSettings></configuration>");
            var path = new ConfigurationEntry { ConfigPropertyName = "bnwinpath" };
            var added = new ConfigurationEntry { ConfigPropertyName = "JobIntervalSeconds" };

            var helper = new ExeConfigHelper(file);
            Assert.Equal("old", helper.ReadAppSettingsEntry(path));
            Assert.Null(helper.ReadAppSettingsEntry(added));
            helper.SetAppSettingsEntry(path, null);
            helper.SetAppSettingsEntry(added, 60);
            helper.Save();

            var reread = new ExeConfigHelper(file);
            Assert.Null(reread.ReadAppSettingsEntry(path));
            Assert.Equal("60", reread.ReadAppSettingsEntry(added));
        }

        [Fact]
        public void AppsettingsJsonHelper_ReadsSetsRemovesAndSavesOneAndTwoLevelKeys()
        {
            // A colon separates two JSON levels: "Logging:LogLevel" reaches the nested LogLevel.
            // Unlike the XML helper, setting null here leaves a value that reads back as an empty
            // string. A missing nested key throws Exception, and a three-level name throws
            // NotImplementedException.
            var file = Path.Combine(TestConfig.NewTempDir(), "Appsettings.json");
            File.WriteAllText(file, "{ \"ServiceName\": \"Svc\", \"Logging\": { \"LogLevel\": \"Info\" } }");
            var name = new ConfigurationEntry { ConfigPropertyName = "ServiceName" };
            var level = new ConfigurationEntry { ConfigPropertyName = "Logging:LogLevel" };

            var helper = new AppsettingsJsonHelper(file);
            Assert.Equal("Info", helper.ReadAppSettingsEntry(level).ToString());
            helper.SetAppSettingsEntry(level, "Debug");
            helper.SetAppSettingsEntry(name, null);
            helper.Save();

            var reread = new AppsettingsJsonHelper(file);
            Assert.Equal("Debug", reread.ReadAppSettingsEntry(level).ToString());
            Assert.Equal("", reread.ReadAppSettingsEntry(name).ToString());
            Assert.Throws<Exception>(() => reread.ReadAppSettingsEntry(new ConfigurationEntry { ConfigPropertyName = "Logging:Missing" }));
            Assert.Throws<NotImplementedException>(() => reread.ReadAppSettingsEntry(new ConfigurationEntry { ConfigPropertyName = "a:b:c" }));
        }

        /// <summary>
        /// InstallRequiredRuntime for a service that needs Microsoft.NETCore.App of the given version,
        /// with only the given scripts on PATH ($BIN is their folder); returns the dotnet script's calls.
        /// </summary>
        private static string InstallRuntimeWithScripts(string requiredVersion, params (string Name, string Script)[] scripts)
        {
            // Each script gets a sh shebang and has $BIN replaced by its folder, so scripts can
            // write to and move files within that folder; chmod makes them executable.
            var bin = TestConfig.NewTempDir();
            foreach (var (name, script) in scripts)
            {
                File.WriteAllText(Path.Combine(bin, name), "#!/bin/sh\n" + script.Replace("$BIN", bin) + "\n");
                System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, name)).WaitForExit();
            }
            // Svc.exe itself is never written. Only Svc.runtimeconfig.json beside it exists, and
            // it names the Microsoft.NETCore.App framework and the version to require.
            var exe = Path.Combine(bin, "Svc.exe");
            File.WriteAllText(Path.ChangeExtension(exe, ".runtimeconfig.json"),
                "{ \"runtimeOptions\": { \"framework\": { \"name\": \"Microsoft.NETCore.App\", \"version\": \"" + requiredVersion + "\" } } }");
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is replaced, not extended, so only these scripts are found. Even standard tools
            // are absent, which is why scripts must call them by full path, such as /bin/sleep and
            // /bin/mv.
            Environment.SetEnvironmentVariable("PATH", bin);
            try
            {
                new dotnetHelper().InstallRequiredRuntime(exe);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // Each line of "calls" holds one dotnet invocation's arguments. If dotnet never ran,
            // the file is absent and ReadAllText throws.
            return File.ReadAllText(Path.Combine(bin, "calls")).Trim();
        }

        [Fact]
        public void DotnetHelper_InstallsRuntimeOfTheRequiredMajorVersion()
        {
            // The dotnet script records its arguments and always lists runtime 7.0.5. Requiring
            // 7.0.1 is met by 7.0.5 with the same major version 7, so only the version and runtime
            // queries happen. Requiring 6.0.0 finds no 6.x, so the last call is the runtime
            // install for 6.0.0.
            const string dotnet = "echo \"$@\" >> $BIN/calls\necho 'Microsoft.NETCore.App 7.0.5 [/x]'";
            Assert.Equal("--version\n--list-runtimes", InstallRuntimeWithScripts("7.0.1", ("dotnet", dotnet)));
            Assert.EndsWith("install --runtime Microsoft.NETCore.App 6.0.0", InstallRuntimeWithScripts("6.0.0", ("dotnet", dotnet)));

            // no dotnet CLI: winget's install puts it on PATH after a while, and the runtime check waits for it
            Assert.Equal("--list-runtimes", InstallRuntimeWithScripts("7.0.1", ("dotnet.later", dotnet), ("winget", "echo v1.9.0"),
                ("cmd", "/bin/sleep 1\n/bin/mv $BIN/dotnet.later $BIN/dotnet")));
        }

        [Theory]
        [InlineData("Microsoft.AspNetCore.App", RuntimeType.AspNetCore)]
        [InlineData("Microsoft.NETCore.App", RuntimeType.NetCore)]
        [InlineData("Microsoft.Unknown.App", null)]
        public void DotnetHelper_RequiredRuntimeFromRuntimeConfig(string framework, RuntimeType? expected)
        {
            // The file carries both a tfm of net8.0 and a framework version of 8.0.1; the version
            // asserted is the framework's 8.0.1, in full.
            var exe = Path.Combine(TestConfig.NewTempDir(), "Svc.exe");
            File.WriteAllText(Path.ChangeExtension(exe, ".runtimeconfig.json"),
                "{ \"runtimeOptions\": { \"tfm\": \"net8.0\", \"framework\": { \"name\": \"" + framework + "\", \"version\": \"8.0.1\" } } }");
            // GetRequiredRuntime is a private instance method reached by reflection. If it is
            // renamed, GetMethod returns null and Invoke throws NullReferenceException.
            var getRequiredRuntime = typeof(dotnetHelper).GetMethod("GetRequiredRuntime", BindingFlags.NonPublic | BindingFlags.Instance);

            if (expected == null)
            {
                // Reflection wraps what the method throws, so an unknown framework name shows up
                // as a TargetInvocationException whose inner exception is
                // InvalidOperationException.
                var e = Assert.Throws<TargetInvocationException>(() => getRequiredRuntime.Invoke(new dotnetHelper(), new object[] { exe }));
                Assert.IsType<InvalidOperationException>(e.InnerException);
                return;
            }

            var required = (Tuple<Version, RuntimeType>)getRequiredRuntime.Invoke(new dotnetHelper(), new object[] { exe });
            Assert.Equal(new Version(8, 0, 1), required.Item1);
            Assert.Equal(expected, required.Item2);
        }
    }
}
