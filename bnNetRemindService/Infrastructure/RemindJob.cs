/*
 * Quartz job that runs the injected service once per trigger firing, logging any failure and
 * rethrowing it so the scheduler still sees the exception. DisallowConcurrentExecution keeps
 * firings of this job from overlapping, so a slow run delays the next one.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Alvedor.bnNETServiceBasics.Service;
using ALVEDOR.Logging;
using Quartz;

namespace bnNetRemindService.Infrastructure
{
    [DisallowConcurrentExecution]
    class RemindJob : IAlvedorJob
    {
        private readonly ILogger _logger;
        private MainService _service;

        public RemindJob(ILogger logger, MainService service)
        {
            _logger = logger;
            _service = service;
        }

        public ILifetimeScope LifetimeScope { get; set; }

        public async Task Execute(IJobExecutionContext context)
        {
            _logger.LogTrace($"{nameof(RemindJob)}.{nameof(Execute)}({context})");

            try
            {
                await _service.Execute().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                // The inner exception is logged separately so its own message and stack are kept
                // beside the outer one.
                if (e.InnerException != null)
                    _logger.LogError(e.InnerException, "Innerexception: " + e.InnerException.Message);
                throw;
            }
        }
    }
}
