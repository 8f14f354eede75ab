/*
 * Builds Quartz jobs through Autofac: each firing gets its own child lifetime scope, the job type
 * from the job detail is resolved from that scope, and the scope is stored on the job as an
 * IAlvedorJob. ReturnJob later disposes that scope, so everything resolved for one run lives as
 * long as that run.
 */
using System;
using Autofac;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Quartz;
using Quartz.Spi;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{ 
	public class AlvedorJobFactory : IJobFactory
	{
		private readonly IServiceBasicsLogger _logger;
		private readonly ILifetimeScope _scope;

		public AlvedorJobFactory(IServiceBasicsLogger logger, ILifetimeScope scope)
		{
			_logger = logger;
			_scope = scope;

		}

		public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
		{
			_logger.LogTrace($"{nameof(AlvedorJobFactory)}.{nameof(NewJob)}({bundle}, {scheduler})");

			var scope = _scope.BeginLifetimeScope();

			if(scope == null) 
				throw new Exception("Boom!");

			var jobType = bundle.JobDetail.JobType;
			_logger.LogInfo($"Neuer Job \"{jobType}\" gestartet:");

			try
			{
				// A resolved type that does not implement IAlvedorJob fails the cast below; that
				// failure, like a failed resolve, is logged and rethrown to the scheduler.
				if (scope.TryResolve(jobType, out var job))
				{
					var newJob = (IAlvedorJob) job;
					newJob.LifetimeScope = scope;
					return newJob;
				}
				else
				{
					throw new InvalidOperationException($"Angeforderter Job-Typ \"{jobType}\" konnte nicht aufgelöst werden.");
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e,e.Message);
				throw;
			}
		}

		public void ReturnJob(IJob job)
		{
			_logger.LogTrace($"{nameof(AlvedorJobFactory)}.{nameof(ReturnJob)}({job})");

			(job as IAlvedorJob)?.LifetimeScope.Dispose();

			_logger.LogInfo($"Job \"{job.GetType()}\" wurde beendet.");
		}
	}
}
