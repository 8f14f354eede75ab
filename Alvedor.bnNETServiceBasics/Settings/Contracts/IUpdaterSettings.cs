/*
 * Settings for the updater: the online update URL, the updater assembly name and source
 * directories, a switch that disables updates, a beta-version flag, and handlers for the
 * configured values.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IUpdaterSettings
    {
        string OnlineUpdateUrl { get; set; }
        string UpdaterAsseblyName { get; set; }
        string UpdaterSourceDirectory { get; set; }
        bool DisableUpdate { get; set; }
        string ServiceUpdateSourceDirectory { get; set; }
        void HandleConfiguredUpdateDisabled();
        void HandleUpdaterLinks();
        bool UseBetaVersion { get; set; }
        void HandleUseBetaVersion();
    }
}
