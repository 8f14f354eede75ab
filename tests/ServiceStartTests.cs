using System.Linq;
using System.Reflection;
using Autofac;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Xunit;

namespace Backend.Tests
{
    public class ServiceStartTests
    {
        private static IContainer BuildContainerAsProgramDoes(Assembly serviceAssembly)
        {
            var program = serviceAssembly.GetTypes().Single(t => t.Name == "Program");
            var buildContainer = program.GetMethod("BuildContainer", BindingFlags.NonPublic | BindingFlags.Static);
            return (IContainer)buildContainer.Invoke(null, null);
        }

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
            TestConfig.SetAppSetting("JobIntervalSeconds", null);
            using (var container = BuildContainerAsProgramDoes(typeof(bnNetRemindService.TextKonstanten).Assembly))
            {
                var serviceControl = container.Resolve<bnNetRemindService.Infrastructure.ServiceControl>();
                Assert.Equal(new[] { "RemindJob", "ServiceInfoWriteJob", "UpdateJob" }, StartAndListJobs(serviceControl));
            }
        }

        [Fact]
        public void DeliveryNoteService_StartSchedulesProcessingHeartbeatAndUpdate()
        {
            using (var container = BuildContainerAsProgramDoes(typeof(bnNETLieferscheinVerarbeitungService.ServiceInfrastructure.ServiceControl).Assembly))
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
            TestConfig.SetAppSetting(setting, "true");
            try
            {
                using (var container = BuildContainerAsProgramDoes(typeof(bnNetRemindService.TextKonstanten).Assembly))
                    Assert.DoesNotContain(job, StartAndListJobs(container.Resolve<bnNetRemindService.Infrastructure.ServiceControl>()));
            }
            finally
            {
                TestConfig.SetAppSetting(setting, "false");
            }
        }
    }
}
