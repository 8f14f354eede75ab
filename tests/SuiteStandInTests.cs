/*
 * Runs each service's job and the wrapper classes against the installation that StandIn points at,
 * and checks either the values they return or the log lines they leave. Each test builds its own
 * container, so state written by one test lives only in what that container's settings point at.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Service;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;
using Alvedor.bnNETServiceBasics.Wrapper.Basics;
using Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums;
using Autofac;
using Xunit;

namespace Backend.Tests
{
    public class SuiteStandInTests
    {
        [Fact]
        public async Task RemindJob_RunReachesClsRemind()
        {
            // The log is caught before the container is built, so lines written while building and
            // running both land in memory. The job runs with a null execution context.
            var log = StandIn.CatchLog();
            using (var container = StandIn.BuildRemindContainer())
            {
                await container.Resolve<bnNetRemindService.Infrastructure.RemindJob>().Execute(null);
            }
            Assert.Contains(log.Logs, l => l.StartsWith("Info|AlvedorRemindService|clsRemind: reminder run"));
        }

        [Fact]
        public async Task LieferscheinVerarbeitungJob_RunReachesComputeAllLieferscheine()
        {
            var log = StandIn.CatchLog();
            using (var container = StandIn.BuildServiceContainer(typeof(bnNETLieferscheinVerarbeitungService.ServiceInfrastructure.ServiceControl).Assembly))
            {
                await container.Resolve<bnNETLieferscheinVerarbeitungService.ServiceInfrastructure.LieferscheinVerarbeitungJob>().Execute(null);
            }
            // Both lines must appear after one Execute: the service's Init call and its first
            // computing run.
            Assert.Contains(log.Logs, l => l.Contains("LieferscheinverarbeitungsService.Init("));
            Assert.Contains(log.Logs, l => l.Contains("LieferscheinverarbeitungsService.ComputeAllLieferscheine: run 1"));
        }

        [Fact]
        public void BasisWrapper_LoginSucceedsForKnownCompanyAndUserOnly()
        {
            using (var container = StandIn.BuildRemindContainer())
            {
                var basis = container.Resolve<BasisWrapper>();

                // A successful login with company and user sets FirmenID, BenutzerID and AppPath,
                // and AppPath equals the BnWin path from the settings.
                basis.Login(null, "001", "ADMIN", false);
                Assert.Equal("001", basis.FirmenID);
                Assert.Equal("ADMIN", basis.BenutzerID);
                Assert.Equal(container.Resolve<IBasicServiceSettings>().BnWinPath.Value, basis.AppPath);

                // The overload without a company logs in by user alone.
                basis.Login(null, "ADMIN", false);
                Assert.Equal("ADMIN", basis.BenutzerID);

                // An unknown company ("999") or an unknown user ("NOBODY") fails with
                // InvalidOperationException in both overloads, with the message "Login failed!".
                Assert.Equal("Login failed!", Assert.Throws<InvalidOperationException>(() => basis.Login(null, "999", "ADMIN", false)).Message);
                Assert.Throws<InvalidOperationException>(() => basis.Login(null, "001", "NOBODY", false));
                Assert.Throws<InvalidOperationException>(() => basis.Login(null, "NOBODY", false));

                basis.FirmenID = null;
                Assert.Null(basis.FirmenID);
            }
        }

        [Fact]
        public void ClsBnNetGrdSrv_WritesAndReadsPerFieldType()
        {
            using (var container = StandIn.BuildRemindContainer())
            {
                var grdSrv = new clsBnNetGrdSrv(container.Resolve<IServiceBasicsLogger>(), container.Resolve<IBasicServiceSettings>());
                // A value written directly with the Mandantenbezogen field type is read back only
                // under that type; read without it, the same field yields "", so values are kept
                // per field type and a missing one reads as empty.
                grdSrv.SchreibenDirekt("LetzterLauf", "2026-12-14", FeldType.Mandantenbezogen);

                Assert.Equal("2026-12-14", grdSrv.Lesen("LetzterLauf", FeldType.Mandantenbezogen));
                Assert.Equal("", grdSrv.Lesen("LetzterLauf"));
            }
        }

        [Fact]
        public void ClsConnRS_AddsReadsAndDeletesRecords()
        {
            using (var container = StandIn.BuildRemindContainer())
            {
                // A new GUID-named database for each run means the Artikel table starts empty, so
                // the first query is at EOF.
                var rs = new clsConnRS("SQL|localhost|Test" + Guid.NewGuid().ToString("N"), container.Resolve<IServiceBasicsLogger>(), container.Resolve<IBasicServiceSettings>());
                rs.SQL("SELECT * FROM Artikel");
                Assert.True(rs.EOF());

                // Adding a record follows this pattern: set fields, Update, then MoveNext. After
                // two rounds, RecordCount is 2.
                foreach (var nummer in new[] { "A-1", "A-2" })
                {
                    rs.set_Field("Nummer", nummer);
                    rs.set_Field("Menge", 3);
                    rs.Update();
                    rs.MoveNext();
                }

                Assert.Equal(2, rs.RecordCount);
                rs.MoveLast();
                Assert.Equal("A-2", rs.get_Field<string>("Nummer"));
                Assert.Equal(3, rs.get_FieldNullable<int>("Menge"));
                // get_FieldNullable gives null for a field that no added record ever set.
                Assert.Null(rs.get_FieldNullable<int>("Preis"));

                // Deleting the first record (A-1) leaves A-2 as both the only record and the
                // current one.
                rs.MoveFirst();
                rs.Delete();
                Assert.Equal(1, rs.RecordCount);
                Assert.Equal("A-2", rs.get_Field<string>("Nummer"));

                string command = "DELETE FROM Artikel";
                object options = null;
                // DatabaseExecuteSQL takes the command and its options by ref, so both need
                // variables. After the DELETE the record set reports EOF.
                rs.DatabaseExecuteSQL(ref command, ref options);
                Assert.True(rs.EOF());
            }
        }

        [Fact]
        public void ClsbnNetLagerSrv_ReadsStockAndRefusesUnknownArticle()
        {
            using (var container = StandIn.BuildRemindContainer())
            {
                var lager = new ClsbnNetLagerSrv(container.Resolve<IServiceBasicsLogger>(), container.Resolve<IBasicServiceSettings>());
                // Init runs before any query. A known article returns its stock (12.5 for A-100),
                // and an unknown one throws Exception with the article number in the message.
                lager.Init();

                Assert.Equal(12.5m, lager.GetLagermengefuerArtikelGesamt("A-100"));
                var e = Assert.Throws<Exception>(() => lager.GetLagermengefuerArtikelGesamt("B-999"));
                Assert.Contains("B-999", e.Message);
            }
        }

        /// <summary>
        /// Three cases for the Grunddaten entry under [DBPfade]: an SQL connection is returned
        /// unchanged, an mdb path raises InvalidOperationException, and no Grunddaten line at all
        /// raises InvalidDataException.
        /// </summary>
        [Theory]
        [InlineData("Grunddaten=SQL|srv|grddat|A||", null)]
        [InlineData(@"Grunddaten=C:\Daten\grddat.mdb", typeof(InvalidOperationException))]
        [InlineData("Adressen=SQL|srv|adr|A||", typeof(InvalidDataException))]
        public void BasicsWrapper_GrunddatenConnectionMustBeSql(string iniLine, Type refusal)
        {
            var bnWin = TestConfig.NewTempDir();
            File.WriteAllText(Path.Combine(bnWin, "bnContrl.ini"), "[DBPfade]\n" + iniLine + "\n");
            // Passing the temp folder as bnWinPath makes the container read this bnContrl.ini.
            using (var container = StandIn.BuildRemindContainer(bnWin))
            {
                var basics = container.Resolve<BasicsWrapper>();
                if (refusal == null)
                    Assert.Equal("SQL|srv|grddat|A||", basics.GetgrddatDbConnectionBnWinStyle());
                else
                    Assert.Throws(refusal, () => basics.GetgrddatDbConnectionBnWinStyle());
            }
        }
    }
}
