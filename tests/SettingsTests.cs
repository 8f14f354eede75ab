/*
 * Tests of how settings are read: the bounds and default of JobIntervalSeconds, BnWin path lookup
 * in Bnwinlocal.ini, keys registered under other names through the Autofac builder, the mandants
 * connection from bnContrl.ini, and three DBI connection string forms.
 */
using System.Configuration;
using System.IO;
using Alvedor.bnNETServiceBasics.Extensions;
using Alvedor.bnNETServiceBasics.IniReader;
using Alvedor.bnNETServiceBasics.Logging;
using Alvedor.bnNETServiceBasics.Service;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Autofac;
using bnNetRemindService.Settings;
using Xunit;

namespace Backend.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Both bounds are inclusive: 30 and 900 are accepted, and an unset value yields 300.
        /// </summary>
        [Theory]
        [InlineData(null, 300)]
        [InlineData("30", 30)]
        [InlineData("900", 900)]
        public void JobIntervalSeconds_DefaultAndBounds(string configured, int expected)
        {
            TestConfig.SetAppSetting("JobIntervalSeconds", configured);
            Assert.Equal(expected, new JobSettings(new ServiceBasicsLogger()).JobIntervalSeconds.Value);
        }

        /// <summary>
        /// Values just outside the range (29 and 901) and text that is no number all raise
        /// ConfigurationErrorsException whose message names the key.
        /// </summary>
        [Theory]
        [InlineData("29")]
        [InlineData("901")]
        [InlineData("five")]
        public void JobIntervalSeconds_RefusesBadValueNamingIt(string configured)
        {
            TestConfig.SetAppSetting("JobIntervalSeconds", configured);
            var e = Assert.Throws<ConfigurationErrorsException>(() => new JobSettings(new ServiceBasicsLogger()));
            Assert.Contains("JobIntervalSeconds", e.Message);
            TestConfig.SetAppSetting("JobIntervalSeconds", null);
        }

        [Fact]
        public void BnWinPath_FromBnwinLocalIni_UncMappingWinsOverAppPath()
        {
            // File.WriteAllText does not create folders, so the bnwinlocal folder for the ini must
            // already exist under the new ProgramFiles.
            var programFiles = TestConfig.NewProgramFiles();
            var appPath = Directory.CreateDirectory(Path.Combine(programFiles, "BnWin")).FullName + "/";
            var uncPath = Directory.CreateDirectory(Path.Combine(programFiles, "unc")).FullName + "/";
            var ini = Path.Combine(programFiles, "bnwinlocal", "Bnwinlocal.ini");

            // AppPathsUNC is a list of path|unc pairs separated by ";". The pair whose left side
            // equals AppPath wins, so appPath maps to uncPath, while "other|x" matches nothing.
            // Both paths end in "/", and the result keeps that.
            File.WriteAllText(ini, $"[StartUp]\nAppPath={appPath}\n[UNC]\nAppPathsUNC=other|x;{appPath}|{uncPath}\n");
            Assert.Equal(uncPath, new BnwinLocalIniReader(new ServiceBasicsLogger(), new NativeMethods()).ReadBnWinPathFromBnwinLocalini());

            // Section and key names are matched regardless of case, and without a UNC section the
            // AppPath value itself is returned.
            File.WriteAllText(ini, $"[startup]\nappPath={appPath}\n");
            Assert.Equal(appPath, new BnwinLocalIniReader(new ServiceBasicsLogger(), new NativeMethods()).ReadBnWinPathFromBnwinLocalini());

            // Once the AppPath folder is gone, the result is null, so the folder's existence is
            // checked.
            Directory.Delete(appPath);
            Assert.Null(new BnwinLocalIniReader(new ServiceBasicsLogger(), new NativeMethods()).ReadBnWinPathFromBnwinLocalini());
        }

        [Fact]
        public void RenamedKeysAndBnContrlIniValues()
        {
            var programFiles = TestConfig.NewProgramFiles();
            var bnWin = Directory.CreateDirectory(Path.Combine(programFiles, "BnWin")).FullName;
            // BnWinPath is emptied, so company and path come only from the "Firma" and "Pfad" keys
            // handed to the registrations. LoginInfo then joins company "042" and user ADMIN with
            // a tab.
            TestConfig.SetAppSetting("BnWinPath", "");
            TestConfig.SetAppSetting("Firma", "042");
            TestConfig.SetAppSetting("Pfad", bnWin);
            var builder = new ContainerBuilder();
            builder.RegisterBnWinMandantUserConfig("Firma");
            builder.RegisterBnWinPathConfig("Pfad");
            builder.RegisterBasicAlvedorServiceInternals();

            using (var container = builder.Build())
            {
                var settings = container.Resolve<IBasicServiceSettings>();
                Assert.Equal("042\tADMIN", settings.LoginInfo);
                Assert.Equal(bnWin, settings.BnWinPath.Value);

                var mandants = container.Resolve<MandantSqlConnectionService>();
                // Without bnContrl.ini, the mandants connection is the KWPUSer.mdb path in BnWin.
                // Once the file has an ALVEDORUser line under [sqlconnect], its value with spaces
                // around "=" trimmed is returned. The same service instance sees the file written
                // after it was created, so the file is read on each call.
                Assert.Equal(Path.Combine(bnWin, "KWPUSer.mdb"), mandants.GetConnectionStringMandants());
                File.WriteAllText(Path.Combine(bnWin, "bnContrl.ini"), "[sqlconnect]\nALVEDORUser = DBI|srv|user|A||\n");
                Assert.Equal("DBI|srv|user|A||", mandants.GetConnectionStringMandants());
            }
        }

        [Fact]
        public void SqlConnectionService_ThreeForms()
        {
            // DBI strings are split on "|". With a user and password filled in, an SQL login
            // results. With both empty, integrated security is used and no User Id appears. With
            // only server and database given, the built-in kwpadmin user is used.
            var service = new SqlConnectionService(new ServiceBasicsLogger());

            var explicitUser = service.GetConnnectionstring(@"DBI|.\SQL|Daten|A|user|secret|");
            Assert.Contains(@"Server=.\SQL;Database=Daten;User Id=user;Password=secret;", explicitUser);

            var windowsAuth = service.GetConnnectionstring("DBI|srv|Daten|A|||");
            Assert.Contains("Server=srv;Database=Daten;Trusted_Connection=yes;Integrated Security=SSPI;", windowsAuth);
            Assert.DoesNotContain("User Id", windowsAuth);

            var builtIn = service.GetConnnectionstring("DBI|srv|Daten");
            Assert.Contains("Server=srv;Database=Daten;User Id=kwpadmin;", builtIn);
        }
    }
}
