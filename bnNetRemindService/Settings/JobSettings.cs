/*
 * Constructing it creates the interval entry and processes its configuration at once, so the value
 * is ready before ServiceControl reads JobIntervalSeconds.Value when it schedules the job.
 */
using bnNetRemindService.Settings.ConfigEntrys;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace bnNetRemindService.Settings
{
    class JobSettings
    {
        public JobIntervalSeconds JobIntervalSeconds { get; private set; }
        private readonly IServiceBasicsLogger _logger;


        public JobSettings(IServiceBasicsLogger logger)
        {
            _logger = logger;

            Initialize();
        }

        private void Initialize()
        {
            _logger.LogTrace($"{nameof(JobSettings)}.{nameof(Initialize)}()");

            JobIntervalSeconds = new JobIntervalSeconds(_logger);
            JobIntervalSeconds.HandleMyConfiguration();

        }
    }
}
