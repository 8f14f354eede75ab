namespace Alvedor.ServiceInstaller.ServiceConfiguration
{
    /// <summary>
    /// Reads and edits the service's configuration file (exe.config or Appsettings.json).
    /// </summary>
    internal interface IConfigurationHelper
    {
        object ReadAppSettingsEntry(ConfigurationEntry conf);
        void SetAppSettingsEntry(ConfigurationEntry conf, object value);
        void Save();
    }
}
