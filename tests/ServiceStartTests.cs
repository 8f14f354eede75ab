/*
 * Starts a service's ServiceControl from a container built as that service's Program builds it,
 * then lists the Quartz jobs the running scheduler holds. The set of jobs depends on app settings
 * that switch the heartbeat and update jobs off.
 */
using System.Linq;
using Autofac;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;

namespace Backend.Tests
{
    public class ServiceStartTests
    {
        /// <summary>
        /// Start must report success. The scheduler is then fetched from StdSchedulerFactory, which
        /// returns the already running default-named scheduler rather than a new one, and job names
        /// are sorted for a stable comparison. Stop runs in finally so no scheduler stays running
        /// into the next test.
        /// </summary>
        private static string[] StartAndListJobs(Topshelf.ServiceControl serviceControl)
        {
            Assert.True(serviceControl.Start(null));
            try
            {
                var scheduler = new StdSchedulerFactory().GetScheduler().Result;
                Assert.True(scheduler.IsStarted);
                return scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.Select(k => k.Name).OrderBy(n => n).ToArray();
            }
            finally
            {
                serviceControl.Stop(null);
            }
        }

        [Fact]
        public void RemindService_StartSchedulesRemindHeartbeatAndUpdate()
        {
            // Clearing JobIntervalSeconds lets the default apply; a value outside 30 to 900 left
            // by another test would make the job settings throw while the container builds.
            TestConfig.SetAppSetting("JobIntervalSeconds", null);
            using (var container = StandIn.BuildRemindContainer())
            {
                var serviceControl = container.Resolve<bnNetRemindService.Infrastructure.ServiceControl>();
                Assert.Equal(new[] { "RemindJob", "ServiceInfoWriteJob", "UpdateJob" }, StartAndListJobs(serviceControl));
            }
        }

        [Fact]
        public void DeliveryNoteService_StartSchedulesProcessingHeartbeatAndUpdate()
        {
            using (var container = StandIn.BuildServiceContainer(typeof(bnNETLieferscheinVerarbeitungService.ServiceInfrastructure.ServiceControl).Assembly))
            {
                var serviceControl = container.Resolve<bnNETLieferscheinVerarbeitungService.ServiceInfrastructure.ServiceControl>();
                Assert.Equal(new[] { "LieferscheinVerarbeitungJob", "ServiceInfoWriteJob", "UpdateJob" }, StartAndListJobs(serviceControl));
            }
        }

        [Theory]
        [InlineData("DoNotTransmitDataForServiceConsole", "ServiceInfoWriteJob")]
        [InlineData("DisableUpdate", "UpdateJob")]
        public void SwitchedOffJobIsNotScheduled(string setting, string job)
        {
            // App settings are process-wide, so the switch is put back to "false" in finally, or
            // the job would stay off for every later test.
            TestConfig.SetAppSetting(setting, "true");
            try
            {
                using (var container = StandIn.BuildRemindContainer())
                    Assert.DoesNotContain(job, StartAndListJobs(container.Resolve<bnNetRemindService.Infrastructure.ServiceControl>()));
            }
            finally
            {
                TestConfig.SetAppSetting(setting, "false");
            }
        }
    }
}
