/*
 * Topshelf start and stop handlers around one Quartz scheduler. Start creates the scheduler, gives
 * it the injected job factory, schedules RemindJob in the ProgramName group, lets the console-data
 * and update controls add their own scheduling, and only then starts it. Stop shuts the same
 * scheduler down, so it relies on Start having set the field first.
 */
using bnNetRemindService.Settings;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using ALVEDOR.Logging;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Topshelf;

namespace bnNetRemindService.Infrastructure
{
    class ServiceControl : Topshelf.ServiceControl
    {
        private readonly ILogger _logger;
        private readonly IJobFactory _jobFactory;
        private readonly IWindowsServiceSettings _windowsServiceSettings;
        private readonly JobSettings _jobSettings;
        private readonly ServiceConsoleDataServiceControl _serviceConsoleDataServiceControl;
        private readonly UpdateServiceControl _updateServiceControl;
        private IScheduler _sched;

        public ServiceControl(
            ILogger logger,
            IJobFactory jobFactory,
            IWindowsServiceSettings windowsServiceSettings,
            JobSettings jobSettings,
            ServiceConsoleDataServiceControl serviceConsoleDataServiceControl,
            UpdateServiceControl updateServiceControl)
        {
            _logger = logger;
            _jobFactory = jobFactory;
            _windowsServiceSettings = windowsServiceSettings;
            _jobSettings = jobSettings;
            _serviceConsoleDataServiceControl = serviceConsoleDataServiceControl;
            _updateServiceControl = updateServiceControl;
        }

        public bool Start(HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Start)}(" + hostControl + ")");
            _logger.LogInfo(_windowsServiceSettings.ServiceName + " wird gestartet...");

            var schedFact = new StdSchedulerFactory();

            // GetScheduler is asynchronous; .Result blocks the service start until the scheduler
            // exists.
            _sched = schedFact.GetScheduler().Result;
            // Without this, Quartz's own factory would need a parameterless constructor, which
            // RemindJob lacks, because it takes a logger and a service.
            _sched.JobFactory = _jobFactory;

            var job = JobBuilder.Create<RemindJob>()
                .WithIdentity(nameof(RemindJob), TextKonstanten.ProgramName)
                .Build();

            // First run 3 seconds after start, then every JobIntervalSeconds (default 300) with no
            // end, for example at 3 s, 303 s and 603 s.
            var trigger = TriggerBuilder.Create()
                .StartAt(System.DateTimeOffset.Now.AddSeconds(3))
                .WithSimpleSchedule(x => x
                    .WithIntervalInSeconds(_jobSettings.JobIntervalSeconds.Value)
                    .RepeatForever())
                .Build();

            _sched.ScheduleJob(job, trigger);
            _serviceConsoleDataServiceControl.Schedule(_sched, TextKonstanten.ProgramName);
            _updateServiceControl.ScheduleAsync(_sched, TextKonstanten.ProgramName).Wait();

            // Triggers do not fire before Start, so all scheduling above finishes before any job
            // runs.
            _sched.Start();
            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            _logger.LogTrace($"{nameof(ServiceControl)}.{nameof(Stop)}(" + hostControl + ")");
            _logger.LogInfo(_windowsServiceSettings.ServiceName + " wird beendet...");
            // The returned task is not awaited, so Stop returns before the shutdown completes.
            _sched.Shutdown();
            return true;
        }
    }
}
