/*
 * Quartz job that asks ServiceInfoWriteService to write this service's information, logging the
 * outer and inner exception of a failure before passing it on to the scheduler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Service;
using Quartz;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
	/// <summary>
	/// DisallowConcurrentExecution keeps Quartz from starting a second run of this job while one is
	/// still writing, even when the heartbeat interval is shorter than a write.
	/// </summary>
	[DisallowConcurrentExecution]
	public class ServiceInfoWriteJob : IAlvedorJob
	{
		private readonly IServiceBasicsLogger _logger;
		private readonly ServiceInfoWriteService _serviceInfoWriteService;

		/// <summary>
		/// AlvedorJobFactory sets this on creation and disposes it in ReturnJob.
		/// </summary>
		public ILifetimeScope LifetimeScope { get; set; }

		public ServiceInfoWriteJob(IServiceBasicsLogger logger, ServiceInfoWriteService serviceInfoWriteService)
		{
			_logger = logger;
			_serviceInfoWriteService = serviceInfoWriteService;
		}


		public async Task Execute(IJobExecutionContext context)
		{
			_logger.LogTrace($"{nameof(ServiceInfoWriteJob)}.{nameof(Execute)}({context})");

			try
			{
				_logger.LogDebug("Start writing ServciceInfo");
				await _serviceInfoWriteService.WriteMyInformationAsync();
			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message);

				if (e.InnerException != null)
					_logger.LogError(e.InnerException, "Innerexception: " + e.InnerException.Message);

				throw;
			}
		}
	}
}
