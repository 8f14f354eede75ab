/*
 * Registers a repeating Quartz heartbeat that runs ServiceInfoWriteJob, unless the settings opt
 * out of sending data to the service console.
 */
using System;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Quartz;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
	public class ServiceConsoleDataServiceControl
	{
		private readonly IServiceConsoleSettings _serviceConsoleSettings;

		public ServiceConsoleDataServiceControl(IServiceConsoleSettings serviceConsoleSettings)
		{
			_serviceConsoleSettings = serviceConsoleSettings;
		}

		public void Schedule(IScheduler scheduler, string programName)
		{
			if (_serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;

			var job = JobBuilder.Create<ServiceInfoWriteJob>()
				.WithIdentity("ServiceInfoWriteJob", programName)
				.Build();

			// First firing is HeartBeatStartUpDelaySeconds after this call, then every
			// HeartBeatIntervalForServiceConsole minutes without end; with 30 and 5 it fires at
			// +30 s, +5 min 30 s, and so on.
			ITrigger trigger = TriggerBuilder.Create()
				.StartAt(DateTimeOffset.Now.AddSeconds(_serviceConsoleSettings.HeartBeatStartUpDelaySeconds))
				.WithSimpleSchedule(x =>
					x.WithIntervalInMinutes(_serviceConsoleSettings.HeartBeatIntervalForServiceConsole)
						.RepeatForever())
				.Build();

			scheduler.ScheduleJob(job, trigger);
		}
	}
}
