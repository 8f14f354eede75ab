/*
 * Start gets a Quartz scheduler and gives it the container's job factory. It then schedules the
 * processing job to fire immediately and every two minutes after that, adds the service-console
 * and updater jobs to the same scheduler, and only then starts it. Stop shuts the scheduler down.
 * The scheduler field is assigned only in Start, so Stop depends on Start having run first on this
 * same instance. Both methods always return true.
 */
using Alvedor.bnNETServiceBasics.Extensions;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using System;
using ILogger = ALVEDOR.Logging.ILogger;

namespace bnNETLieferscheinVerarbeitungService.ServiceInfrastructure
{
    internal class ServiceControl : Topshelf.ServiceControl
    {
        private readonly ILogger _logger;
        private readonly IJobFactory _jobFactory;
        private readonly ISchedulerFactory _schedulerFactory;
        private readonly IWindowsServiceSettings _windowsServiceSettings;
        private readonly ServiceConsoleDataServiceControl _serviceConsoleDataServiceControl;
        private readonly UpdateServiceControl _updateServiceControl;
        /// <summary>
        /// Stays null until Start runs.
        /// </summary>
        private IScheduler _sched;

        public ServiceControl(ILogger logger, IJobFactory jobFactory, IWindowsServiceSettings windowsServiceSettings, ServiceConsoleDataServiceControl serviceConsoleDataServiceControl, UpdateServiceControl updateServiceControl, ISchedulerFactory schedulerFactory)
        {
            _logger = logger;
            _jobFactory = jobFactory;
            _schedulerFactory = schedulerFactory;
            _windowsServiceSettings = windowsServiceSettings;
            _serviceConsoleDataServiceControl = serviceConsoleDataServiceControl;
            _updateServiceControl = updateServiceControl;
        }

        public bool Start(Topshelf.HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Start)}({hostControl})");
            _logger.LogInfo($"{_windowsServiceSettings.ServiceName} wird gestartet...");
#pragma warning disable 618
            // Blocks until the factory supplies the scheduler.
            _sched = _schedulerFactory.GetScheduler().Result;
#pragma warning restore 618
            // Must be set before any job fires, because LieferscheinVerarbeitungJob has no
            // parameterless constructor and can only be created through this factory.
            _sched.JobFactory = _jobFactory;

            // The job key uses the class name as its name and the service name as its group.
            var job = JobBuilder
                .Create<LieferscheinVerarbeitungJob>()
                .WithIdentity(nameof(LieferscheinVerarbeitungJob), _windowsServiceSettings.ServiceName)
                .Build();

            // The interval is 120 seconds, from TimeSpan.FromMinutes(2).TotalSeconds.
            // RepeatForever keeps it firing until the scheduler is shut down.
            var trigger = TriggerBuilder.Create()
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInSeconds((int)TimeSpan.FromMinutes(2).TotalSeconds).WithMisfireHandlingInstructionIgnoreMisfires().RepeatForever())
                .Build();

            _sched.ScheduleJob(job, trigger);
            _serviceConsoleDataServiceControl.Schedule(_sched, _windowsServiceSettings.ServiceName);
#pragma warning disable 618
            // Waits for the update job to be scheduled, so every job is registered before the
            // scheduler starts.
            _updateServiceControl.ScheduleAsync(_sched, _windowsServiceSettings.ServiceName).Wait();
#pragma warning restore 618
            _sched.Start();

            return true;
        }

        public bool Stop(Topshelf.HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Stop)}({hostControl})");
            _logger.LogInfo($"{_windowsServiceSettings.ServiceName} wird beendet...");
            // The returned task is not awaited, so Stop returns right away.
            _sched.Shutdown();
            return true;
        }
    }
}
