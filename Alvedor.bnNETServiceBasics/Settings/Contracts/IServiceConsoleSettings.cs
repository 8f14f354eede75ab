/*
 * Settings for reporting to a service console: the mandant to use, a heartbeat interval and a
 * start-up delay in seconds held as bytes (0 to 255), a flag to stop data transmission, and
 * handlers for each configured value.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IServiceConsoleSettings
    {
        string BnWinMandantForServiceConsole { get; }
        byte HeartBeatIntervalForServiceConsole { get; set; }
        bool DoNotTransmitDataForServiceConsole { get; set; }
        byte HeartBeatStartUpDelaySeconds { get; set; }
        void HandleConfiguredDoNotTransmitDataForServiceConsole();
        void HandleConfiguredHeartBeatIntervalForServiceConsole();
        void HandleConfiguredHeartBeatStartUpDelayForServiceConsole();
    }
}
