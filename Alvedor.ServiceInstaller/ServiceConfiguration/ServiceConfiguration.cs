using System.Collections.Generic;

namespace Alvedor.ServiceInstaller.ServiceConfiguration
{
    /// <summary>
    /// What the installer installs: read from ServiceConfiguration.json beside it.
    /// </summary>
    public class ServiceConfiguration
    {
        public string ServiceExeFileName { get; set; }
        public List<ConfigurationEntry> ConfigurationEntries { get; set; } = new List<ConfigurationEntry>();
        public bool StartServiceAfterInstallation { get; set; }
        public List<BatchedProcessStartInfo> PostInstallBatchedProcessStartInfos { get; set; }
    }

    /// <summary>
    /// A program started after the installation.
    /// </summary>
    public class BatchedProcessStartInfo
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
    }

    /// <summary>
    /// A key of the service's configuration; Type marks the entries the installer treats apart
    /// (ServiceName, ServiceDisplayName, ...), WizzardIteration those the user is asked for.
    /// </summary>
    public class ConfigurationEntry
    {
        public string ConfigPropertyName { get; set; }
        public string InitialValue { get; set; }
        public System.Type Type { get; set; }
        public bool WizzardIteration { get; set; }
        public bool Optional { get; set; }
    }

    public class ServiceName { }
    public class ServiceDisplayName { }
    public class ServiceDescription { }
    public class BnWinPathConfiguration { }
    public class ExecutingMandantConfiguration { }
}
