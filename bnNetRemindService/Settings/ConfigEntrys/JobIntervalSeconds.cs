/*
 * Integer configuration entry for the job interval in seconds, named after its class, defaulting
 * to 300 and handled with the bounds 30 and 900.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings;
using ALVEDOR.Logging;

namespace bnNetRemindService.Settings.ConfigEntrys
{
    class JobIntervalSeconds: NameableConfigSettingInteger
    {
        public JobIntervalSeconds(IServiceBasicsLogger logger) : base(logger)
        {
            DefaultValue = 300;
            SetName(nameof(JobIntervalSeconds));
        }

        public override void HandleMyConfiguration()
        {
            HandleMyConfiguration(30, 900);
        }
    }
}
