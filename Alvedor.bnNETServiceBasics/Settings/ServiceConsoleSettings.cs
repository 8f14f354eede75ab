/*
 * Reads the settings for reporting to the service console. These are the company to report under,
 * whether to skip transmitting data (false by default), the heartbeat interval (default 5) and the
 * start-up delay in seconds (default 30). Both numbers are parsed with byte.Parse, so only 0 to
 * 255 fit; text such as 300 or -1 does not parse. Each Handle method rereads one setting, so a
 * caller can refresh a value after construction.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class ServiceConsoleSettings : ConfigSettingBase, IServiceConsoleSettings
    {
        public string BnWinMandantForServiceConsole { get; }
        public byte HeartBeatIntervalForServiceConsole { get; set; }
        public bool DoNotTransmitDataForServiceConsole { get; set; }
        public byte HeartBeatStartUpDelaySeconds { get; set; }

        public ServiceConsoleSettings(IServiceBasicsLogger logger) : base(logger)
        {
            BnWinMandantForServiceConsole = ReadSetting(nameof(BnWinMandantForServiceConsole));
            HandleConfiguredDoNotTransmitDataForServiceConsole();
            HandleConfiguredHeartBeatIntervalForServiceConsole();
            HandleConfiguredHeartBeatStartUpDelayForServiceConsole();
        }

        public void HandleConfiguredDoNotTransmitDataForServiceConsole()
            => DoNotTransmitDataForServiceConsole = ReadSetting(nameof(DoNotTransmitDataForServiceConsole), false, bool.Parse);

        public void HandleConfiguredHeartBeatIntervalForServiceConsole()
            => HeartBeatIntervalForServiceConsole = ReadSetting(nameof(HeartBeatIntervalForServiceConsole), (byte)5, byte.Parse);

        public void HandleConfiguredHeartBeatStartUpDelayForServiceConsole()
            => HeartBeatStartUpDelaySeconds = ReadSetting(nameof(HeartBeatStartUpDelaySeconds), (byte)30, byte.Parse);
    }
}
