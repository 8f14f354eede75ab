/*
 * Quartz job that runs one processing pass per trigger firing through IZugferdWrapper. A failure
 * is logged together with its inner exception and then rethrown, so Quartz still sees the run
 * fail.
 */
using Autofac;
using bnNETLieferscheinVerarbeitungService.Wrapper.Contracts;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Quartz;
using System;
using System.Threading.Tasks;
using ILogger = ALVEDOR.Logging.ILogger;

namespace bnNETLieferscheinVerarbeitungService.ServiceInfrastructure
{
    /// <summary>
    /// Quartz will not start a second run of this job while one is still running, even if a pass
    /// takes longer than the trigger interval.
    /// </summary>
    [DisallowConcurrentExecution]
    internal class LieferscheinVerarbeitungJob : IAlvedorJob
    {
        private readonly ILogger _logger;
        private readonly IZugferdWrapper _zugferdWrapper;

        public LieferscheinVerarbeitungJob(ILogger logger, IZugferdWrapper zugferdWrapper)
        {
            _logger = logger;
            _zugferdWrapper = zugferdWrapper;
        }

        public ILifetimeScope LifetimeScope { get; set; }
        
        public Task Execute(IJobExecutionContext context)
        {
            _logger.LogTrace($"{nameof(LieferscheinVerarbeitungJob)}.{nameof(Execute)}({context})");

            try
            {
                _zugferdWrapper.ComputeAllLieferscheine();
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, exc.Message);

                if (exc.InnerException != null)
                {
                    _logger.LogError(exc.InnerException, $"InnerException: {exc.InnerException.Message}");
                }

                // Rethrowing keeps the original stack trace and reports the failure to Quartz.
                throw;
            }

            return Task.CompletedTask;
        }
    }
}
