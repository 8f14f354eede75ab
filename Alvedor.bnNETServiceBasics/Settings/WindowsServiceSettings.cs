/*
 * Holds the name, description and display name of a Windows service. They are either read from
 * configuration under the property names or given to the second constructor. That constructor
 * reads nothing and takes the values as they are, null included. Because the keys come from
 * nameof, renaming a property changes what the first constructor reads.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class WindowsServiceSettings : ConfigSettingBase, IWindowsServiceSettings
    {
        public string ServiceName { get; set; }
        public string ServiceDescription { get; set; }
        public string ServiceDisplayName { get; set; }

        public WindowsServiceSettings(IServiceBasicsLogger logger) : base(logger)
        {
            ServiceName = ReadSetting(nameof(ServiceName));
            ServiceDescription = ReadSetting(nameof(ServiceDescription));
            ServiceDisplayName = ReadSetting(nameof(ServiceDisplayName));
        }

        public WindowsServiceSettings(IServiceBasicsLogger logger, string serviceName, string serviceDescription, string serviceDisplayName) : base(logger)
        {
            ServiceName = serviceName;
            ServiceDescription = serviceDescription;
            ServiceDisplayName = serviceDisplayName;
        }
    }
}
