/*
 * Checks the heartbeat path end to end. A log file of known content is put under NLog's
 * configuration, and the remind service's log analyzer counts its levels. A service log record is
 * then built from the counts and written through the service-console adapter. The test reads back
 * the one line this adds to ServiceConsole.log. The three cases vary the rule's logger pattern and
 * level, and each expects its own reported level name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Service;
using Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole;
using ALVEDOR.Logging;
using Autofac;
using NLog;
using LogLevel = NLog.LogLevel;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Backend.Tests
{
    public class HeartbeatTests
    {
        /// <summary>
        /// Records from earlier runs stay in this file, so the test must separate its own line from
        /// theirs.
        /// </summary>
        private static readonly string ServiceConsoleLog = Path.Combine(StandIn.ProgramFiles, "bnwinlocal", "bin", "ServiceConsole.log");

        /// <summary>
        /// Writes a log file of known counts under a file target of the wildcard rule or of a rule
        /// for the service's logger alone; the target takes no new lines (Fatal only, or Off).
        /// </summary>
        private static void LogToKnownFile(string loggerNamePattern, LogLevel level)
        {
            var file = Path.Combine(TestConfig.NewTempDir(), "heartbeat.log");
            File.WriteAllLines(file, new[]
            {
                "2026-12-14 10:00:00.0000|INFO|AlvedorRemindService|one",
                "2026-12-14 10:00:00.0000|WARN|AlvedorRemindService|two",
                "2026-12-14 10:00:00.0000|WARN|ServiceBasics|three",
                "continued without a level",
                "2026-12-14 10:00:00.0000|ERROR|AlvedorRemindService|four",
                "2026-12-14 10:00:00.0000|FATAL|AlvedorRemindService|five",
            });
            var configuration = new LoggingConfiguration();
            configuration.AddRule(level, level,
                new FileTarget("file") { FileName = file, Layout = "${longdate}|${level:uppercase=true}|${logger}|${message}" }, loggerNamePattern);
            // LogManager.Configuration is global to the process, so each case replaces whatever an
            // earlier test set.
            LogManager.Configuration = configuration;
        }

        /// <summary>
        /// ServiceInfoWriteService's write, with the service's assembly where the test runner
        /// has no entry assembly.
        /// </summary>
        [Theory]
        [InlineData("*", "Fatal", "Fatal")]
        [InlineData("AlvedorRemindService", "Fatal", "FATAL")]
        [InlineData("*", "Off", "NONE")]
        public async Task Heartbeat_WritesRecordWithCountsOfTheLogFile(string loggerNamePattern, string level, string reportedLevel)
        {
            LogToKnownFile(loggerNamePattern, LogLevel.FromString(level));
            // Lines already present are counted so that the check below looks only at what this
            // run appends. A missing file counts as zero lines.
            var linesBefore = File.Exists(ServiceConsoleLog) ? File.ReadAllLines(ServiceConsoleLog).Length : 0;

            using (var container = StandIn.BuildRemindContainer())
            {
                var analyzer = container.Resolve<LogAnalyzer>();
                var (lines, warnings, errors, fatals) = await analyzer.CountOccurencesAsync();
                var log = container.Resolve<ServiceLogCreator>().CreateServiceLog(typeof(bnNetRemindService.TextKonstanten).Assembly, "Test Service", 5,
                    "001", analyzer.GetCurrentLogDirectory(), analyzer.GetCurrentLogLevel(), lines, warnings, errors, fatals, null);
                container.Resolve<ServiceConsoleDatabaseAdapter>().WriteToDb(log);
            }

            // Single fails the test if the write added no line or more than one.
            var record = File.ReadAllLines(ServiceConsoleLog).Skip(linesBefore).Single();
            Assert.Contains("Connection=SQL|localhost|bnGrunddaten;ServiceName=Test Service;", record);
            Assert.Contains(";LogLevel=" + reportedLevel + ";", record);
            // The expected counts follow from the file written above. Five lines carry a level and
            // the continuation line does not. Both WARN lines count, including the one from
            // ServiceBasics, and there is one ERROR and one FATAL.
            Assert.Contains("ExecutingMandant=001;LogLevelLines=5;LogLevelWarnings=2;LogLevelErrors=1;LogLevelFatals=1", record);
        }
    }
}
