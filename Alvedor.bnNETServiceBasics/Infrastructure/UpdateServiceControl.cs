/*
 * Schedules UpdateJob with two triggers: a startup trigger firing 60 seconds after scheduling and
 * a daily cron trigger in local time. One overload picks the nightly time at random; the other
 * places it after given busy intervals and falls back to a random time if that fails. The startup
 * trigger's fixed name is shared with UpdateJob, which unschedules it on its first run. Both
 * overloads register the job and its triggers in one ScheduleJobs call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Quartz;
using TimeSpan = System.TimeSpan;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
	public class UpdateServiceControl
	{
		/// <summary>
		/// UpdateJob.Execute matches on this trigger name, so changing it here changes which
		/// trigger UpdateJob removes.
		/// </summary>
		public const string StartupUpdateTryingTriggerId = "StartupUpdateTryingTrigger";

		private readonly IServiceBasicsLogger _logger;
		private readonly IUpdaterSettings _updaterSettings;

		private const int SecondsAfterStartupToUpdate = 60;

		public UpdateServiceControl(IServiceBasicsLogger logger, IUpdaterSettings updaterSettings)
		{
			_logger = logger;
			_updaterSettings = updaterSettings;
		}

		public async System.Threading.Tasks.Task ScheduleAsync(IScheduler scheduler, string programName)
		{
			_logger.LogTrace($"{nameof(UpdateServiceControl)}.{nameof(ScheduleAsync)}({scheduler}, {programName})");

			if (_updaterSettings.DisableUpdate)
			{
				_logger.LogWarning("Automatic update disabled by config!");
				return;
			}

			var updateJob = JobBuilder.Create<UpdateJob>()
				.WithIdentity("UpdateJob", programName)
				.Build();

			var startupTryingUpdateTrigger = GetStartupTryingUpdateTrigger(updateJob);

			//Random day Time between 1 and 4 o'clock
			var random = new Random();
			// Random.Next excludes its upper bound, so hours range from 1 to 3 and minutes from 0
			// to 58.
			var hour = random.Next(1,4);
			var minute = random.Next(0,59);
			
			_logger.LogInfo($"Automatic update scheduled for {hour:00}:{minute:00}");

			//avoid updates when users have there tea in front of them
			var nightlyTrigger = TriggerBuilder.Create().WithSchedule(
				CronScheduleBuilder.DailyAtHourAndMinute(hour, minute)
					.InTimeZone(TimeZoneInfo.Local))
				.StartNow()
				.ForJob(updateJob)
				.Build();
			
			// With replace false, Quartz rejects the call if a job or trigger with the same key is
			// already stored, for example when this is called twice for one programName.
			var triggersAndJobs = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();
			triggersAndJobs.Add(updateJob, new HashSet<ITrigger>(new[] { startupTryingUpdateTrigger, nightlyTrigger }));

			await scheduler.ScheduleJobs(triggersAndJobs, false).ConfigureAwait(false);
		}

		public async System.Threading.Tasks.Task ScheduleAsync(IScheduler scheduler, string programName, IEnumerable<DateTimeInterval> notBetweenTheseIntervals, short additionalHours = 1 , short additionalMinutes = 0)
		{
			_logger.LogTrace($"{nameof(UpdateServiceControl)}.{nameof(ScheduleAsync)}({scheduler}, {programName}, {notBetweenTheseIntervals}, {additionalHours}, {additionalMinutes})");

			if (_updaterSettings.DisableUpdate)
			{
				_logger.LogWarning("Automatic update disabled by config!");
				return;
			}

			var updateJob = JobBuilder.Create<UpdateJob>()
				.WithIdentity("UpdateJob", programName)
				.Build();

			var startupTryingUpdateTrigger = GetStartupTryingUpdateTrigger(updateJob);

			// Intervals whose latest Bis is 22:30, with the default one additional hour, give
			// 23:30.
			var (hour, minute) = GetUpdateScheduleTime(notBetweenTheseIntervals, additionalHours, additionalMinutes);

			_logger.LogInfo($"Nightly update scheduled for {hour:00}:{minute:00}");

			//avoid updates when users have there tea in front of them
			var nightlyTrigger = TriggerBuilder.Create().WithSchedule(
				CronScheduleBuilder.DailyAtHourAndMinute(hour, minute)
					.InTimeZone(TimeZoneInfo.Local))
				.StartNow()
				.ForJob(updateJob)
				.Build();
			
			var triggersAndJobs = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();
			triggersAndJobs.Add(updateJob, new HashSet<ITrigger>(new[] { startupTryingUpdateTrigger, nightlyTrigger }));

			await scheduler.ScheduleJobs(triggersAndJobs, false).ConfigureAwait(false);
		}

		private ITrigger GetStartupTryingUpdateTrigger(IJobDetail updateJob)
		{
			// The identity has no group, so the trigger key is StartupUpdateTryingTrigger in
			// Quartz's default group regardless of programName.
			return TriggerBuilder.Create()
				.WithSchedule(SimpleScheduleBuilder.Create()
					.WithIntervalInSeconds(10))
				.StartAt(DateTimeOffset.Now.AddSeconds(SecondsAfterStartupToUpdate))
				.WithIdentity(StartupUpdateTryingTriggerId)
				.ForJob(updateJob)
				.Build();
		}

		/// <summary>
		/// Offsets are passed as minutes then hours, matching the extension's parameter order. Any
		/// exception, such as one from an empty interval list or from a result wrapping into the
		/// intervals, leads to a random hour from 1 to 3 instead; only Hours and Minutes of the
		/// TimeSpan are used.
		/// </summary>
		private (int, int) GetUpdateScheduleTime(IEnumerable<DateTimeInterval> notBetweenTheseIntervals, short additionalHours , short additionalMinutes)
		{
			int hour;
			int minute;
			try
			{
				var updateScheduleTime =
					DateTimeIntervalExtension.GetTimeAfterIntervals(notBetweenTheseIntervals, additionalMinutes, additionalHours);
				hour = updateScheduleTime.Hours;
				minute = updateScheduleTime.Minutes;
			}
			catch (Exception e)
			{
                _logger.LogError(e, "Couldnt determine scheduletime from jobschedule intervals. Using random time.");

				var random = new Random();
                hour = random.Next(1,4);
                minute = random.Next(0, 59);
			}

			return (hour,minute);
		}
	}
}
