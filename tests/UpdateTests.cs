/*
 * Each test gets a fresh instance, so the constructor starts a new HTTP listener on a free
 * loopback port and points the update settings at it, and Dispose closes it again. The tests run
 * UpdateJob directly, start the whole service under mono and wait for the updater it launches,
 * check the triggers UpdateServiceControl schedules, and check the interval arithmetic those
 * triggers use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Autofac;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The automatic update against an update server on 127.0.0.1 that serves the test updater zipped.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly HttpListener _server = new HttpListener();
        private readonly string _url;

        public UpdateTests()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped again so that HttpListener
            // can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            // The updater must already be built at this Debug/net48 path. It is zipped once in
            // memory; leaveOpen keeps the MemoryStream usable after disposing the ZipArchive,
            // which completes the archive before its bytes are served.
            var updaterExe = Path.Combine(StandIn.RepositoryRoot, "tests", "ServiceUpdater", "bin", "Debug", "net48", "ServiceUpdater.exe");
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                archive.CreateEntryFromFile(updaterExe, "ServiceUpdater.exe");

            _server.Prefixes.Add(_url);
            _server.Start();
            // The background loop answers every request: only the exact path
            // /Updater/ServiceUpdater.zip gets 200 with the zip, and anything else gets 404, which
            // is how the failing-server test provokes an error.
            Task.Run(() =>
            {
                while (_server.IsListening)
                {
                    var context = _server.GetContext();
                    var found = context.Request.Url.AbsolutePath == "/Updater/ServiceUpdater.zip";
                    context.Response.StatusCode = found ? 200 : 404;
                    if (found)
                        context.Response.OutputStream.Write(zip.ToArray(), 0, (int)zip.Length);
                    context.Response.Close();
                }
            });

            // These three settings make the update URL the listener's root plus
            // "Updater/ServiceUpdater.zip".
            TestConfig.SetAppSetting("OnlineUpdateUrl", _url);
            TestConfig.SetAppSetting("UpdaterAsseblyName", "ServiceUpdater");
            TestConfig.SetAppSetting("UpdaterSourceDirectory", "Updater");
        }

        public void Dispose()
        {
            _server.Close();
            // UpdaterSourceDirectory is restored because a test changes it, and app settings
            // outlive this instance.
            TestConfig.SetAppSetting("UpdaterSourceDirectory", "Updater");
        }

        /// <summary>
        /// The folder, under the common application data folder, into which the job downloads the
        /// zip and extracts the updater. It is named after the service with ".Updater" appended.
        /// </summary>
        private static string UpdaterFolder(string serviceName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ALVEDOR Informationssysteme GmbH", serviceName + ".Updater");

        private static async Task<IList<string>> ExecuteUpdateJob()
        {
            var log = StandIn.CatchLog();
            using (var container = StandIn.BuildRemindContainer())
            {
                // Unlike the other jobs, UpdateJob is given a real execution context, built from a
                // fired-trigger bundle whose trigger is named NightlyTrigger.
                var job = JobBuilder.Create<UpdateJob>().WithIdentity("UpdateJob", "Test").Build();
                var bundle = new TriggerFiredBundle(job, new SimpleTriggerImpl("NightlyTrigger"), null, false, DateTimeOffset.Now, null, null, null);
                await container.Resolve<UpdateJob>().Execute(new JobExecutionContextImpl(null, bundle, null));
            }
            return log.Logs;
        }

        [Fact]
        public async Task UpdateJob_DownloadsAndExtractsTheUpdater()
        {
            // The run must log no error from the ServiceBasics logger and must leave both the
            // downloaded zip and the extracted exe in the TestService updater folder.
            Assert.DoesNotContain(await ExecuteUpdateJob(), l => l.StartsWith("Error|ServiceBasics|"));
            Assert.True(File.Exists(Path.Combine(UpdaterFolder("TestService"), "ServiceUpdater.zip")));
            Assert.True(File.Exists(Path.Combine(UpdaterFolder("TestService"), "ServiceUpdater.exe")));
        }

        [Fact]
        public async Task UpdateJob_FailingServerIsLoggedAndNothingExtracted()
        {
            // With "Missing" as the source directory the server answers 404. The error line quotes
            // the full URL, and the updater folder ends up with no files.
            TestConfig.SetAppSetting("UpdaterSourceDirectory", "Missing");
            var log = await ExecuteUpdateJob();

            Assert.Contains(log, l => l.StartsWith("Error|ServiceBasics|Updater konnte nicht von '" + _url + "Missing/ServiceUpdater.zip'"));
            Assert.Empty(Directory.GetFiles(UpdaterFolder("TestService")));
        }

        /// <summary>
        /// The service as its users start it: about a minute after start it downloads, extracts,
        /// writes UpdaterConfiguration.json and starts the updater, which leaves a trace.
        /// </summary>
        [Fact]
        public void Service_StartsTheUpdaterAboutAMinuteAfterStart()
        {
            var serviceDir = TestConfig.NewTempDir();
            // Copies the dlls, every file whose name contains bnNetRemindService.exe (the exe and
            // its config) and NLog.config into an empty folder. The copied config then gets this
            // server's URL by text replacement, which only takes effect if the shipped config has
            // the key with an empty value written exactly that way.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.Contains("bnNetRemindService.exe") || f.EndsWith("NLog.config")))
                File.Copy(file, Path.Combine(serviceDir, Path.GetFileName(file)));
            var config = Path.Combine(serviceDir, "bnNetRemindService.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"OnlineUpdateUrl\" value=\"\"", $"key=\"OnlineUpdateUrl\" value=\"{_url}\""));

            var trace = Path.Combine(UpdaterFolder("AlvedorRemindService"), "UpdaterTrace.txt");
            // A trace left by an earlier run is deleted, so only this run's trace can pass.
            if (File.Exists(trace)) File.Delete(trace);

            // The service runs under mono with ProgramFiles passed to the child. Its standard
            // output is redirected and read asynchronously into a no-op handler so the child never
            // blocks on a full pipe.
            var startInfo = new ProcessStartInfo("mono", "bnNetRemindService.exe") { WorkingDirectory = serviceDir, UseShellExecute = false, RedirectStandardOutput = true };
            startInfo.EnvironmentVariables["ProgramFiles"] = StandIn.ProgramFiles;
            using (var service = Process.Start(startInfo))
            {
                service.OutputDataReceived += (s, e) => { };
                service.BeginOutputReadLine();
                try
                {
                    // Polls every 500 ms for up to 120 seconds and stops early if the service
                    // exits. The extra 500 ms after the trace appears gives the updater time to
                    // finish writing it.
                    var deadline = DateTime.Now.AddSeconds(120);
                    while (!File.Exists(trace) && DateTime.Now < deadline && !service.HasExited)
                        Thread.Sleep(500);
                    Thread.Sleep(500);

                    Assert.True(File.Exists(trace), "the updater left no trace");
                    var written = File.ReadAllText(trace);
                    // The trace has to carry the service's own process id, its service name and
                    // this server's URL, which shows that the service handed its own configuration
                    // to the updater.
                    Assert.Contains($"\"ProcessId\":{service.Id},", written);
                    Assert.Contains("\"ServiceName\":\"AlvedorRemindService\"", written);
                    Assert.Contains($"\"OnlineUpdateUrl\":\"{_url}\"", written);
                }
                finally
                {
                    // The service is killed in finally, whatever the assertions did, so it cannot
                    // outlive the test.
                    if (!service.HasExited) service.Kill();
                }
            }
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public async Task UpdateServiceControl_SchedulesStartupAndNightlyTrigger(bool withIntervals, bool disabled)
        {
            TestConfig.SetAppSetting("DisableUpdate", disabled ? "true" : "false");
            // A scheduler with a unique instance name keeps these triggers apart from the
            // default-named scheduler other tests start and stop.
            var scheduler = await new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString() }).GetScheduler();
            try
            {
                using (var container = StandIn.BuildRemindContainer())
                {
                    var control = container.Resolve<UpdateServiceControl>();
                    var today = DateTime.Today;
                    if (withIntervals)
                        await control.ScheduleAsync(scheduler, "Test", new[] { new DateTimeInterval(today.AddHours(22), today.AddHours(23).AddMinutes(30)) });
                    else
                        await control.ScheduleAsync(scheduler, "Test");
                }

                var triggers = await scheduler.GetTriggersOfJob(new JobKey("UpdateJob", "Test"));
                if (disabled)
                {
                    Assert.Empty(triggers);
                    return;
                }

                // Two triggers are expected: the startup trigger, whose start lies more than 50
                // seconds ahead, and a cron trigger for the nightly run.
                Assert.Equal(2, triggers.Count);
                Assert.Contains(triggers, t => t.Key.Name == UpdateServiceControl.StartupUpdateTryingTriggerId && t.StartTimeUtc > DateTimeOffset.UtcNow.AddSeconds(50));
                var nightly = (ICronTrigger)triggers.Single(t => t is ICronTrigger);
                // With an interval from 22:00 to 23:30, the nightly run falls at 00:30, one hour
                // after that interval ends. Without intervals, the expression only has to fall at
                // some minute of hour 1, 2 or 3.
                if (withIntervals)
                    Assert.Equal("0 30 0 ? * *", nightly.CronExpressionString);
                else
                    Assert.Matches(@"^0 \d+ [123] \? \* \*$", nightly.CronExpressionString);
            }
            finally
            {
                await scheduler.Shutdown();
                TestConfig.SetAppSetting("DisableUpdate", "false");
            }
        }

        [Fact]
        public void DateTimeIntervalExtension_TimeAfterAndBeforeSpans()
        {
            var today = DateTime.Today;
            var evening = new[] { new DateTimeInterval(today.AddHours(22), today.AddHours(23).AddMinutes(30)), new DateTimeInterval(today.AddHours(8), today.AddHours(18)) };

            // With intervals 22:00–23:30 and 08:00–18:00, the time after them is 00:30, one hour
            // past the 23:30 end. The time before them is 07:45, 15 minutes ahead of the earliest
            // start at 08:00.
            Assert.Equal(new TimeSpan(0, 30, 0), evening.GetTimeAfterIntervals(0, 1));
            Assert.Equal(new TimeSpan(7, 45, 0), evening.GetTimeBeforeIntervals(15));

            // With one interval covering 00:30 to 23:45, both the time after and the time before
            // raise InvalidOperationException.
            var allDay = new[] { new DateTimeInterval(today.AddMinutes(30), today.AddHours(23).AddMinutes(45)) };
            Assert.Throws<InvalidOperationException>(() => allDay.GetTimeAfterIntervals(0, 2));
            Assert.Throws<InvalidOperationException>(() => allDay.GetTimeBeforeIntervals(0, 1));
        }
    }
}
