/*
 * Reads the update settings once, in the constructor. DisableUpdate and UseBetaVersion default to
 * false. The online URL, the updater assembly name and the two source directories are plain
 * strings with no default and no check. Every key is the property's own name through nameof, so
 * renaming a property changes the key it is read under.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class UpdaterSettings : ConfigSettingBase, IUpdaterSettings
    {
        public string OnlineUpdateUrl { get; set; }
        public string UpdaterAsseblyName { get; set; }
        public string UpdaterSourceDirectory { get; set; }
        public bool DisableUpdate { get; set; }
        public string ServiceUpdateSourceDirectory { get; set; }
        public bool UseBetaVersion { get; set; }

        public UpdaterSettings(IServiceBasicsLogger logger) : base(logger)
        {
            HandleConfiguredUpdateDisabled();
            HandleUpdaterLinks();
            HandleUseBetaVersion();
        }

        public void HandleConfiguredUpdateDisabled()
            => DisableUpdate = ReadSetting(nameof(DisableUpdate), false, bool.Parse);

        public void HandleUpdaterLinks()
        {
            OnlineUpdateUrl = ReadSetting(nameof(OnlineUpdateUrl));
            UpdaterAsseblyName = ReadSetting(nameof(UpdaterAsseblyName));
            UpdaterSourceDirectory = ReadSetting(nameof(UpdaterSourceDirectory));
            ServiceUpdateSourceDirectory = ReadSetting(nameof(ServiceUpdateSourceDirectory));
        }

        public void HandleUseBetaVersion()
            => UseBetaVersion = ReadSetting(nameof(UseBetaVersion), false, bool.Parse);
    }
}
