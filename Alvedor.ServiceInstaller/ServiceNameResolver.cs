using System.IO;
using Alvedor.ServiceInstaller.ServiceConfiguration;

namespace Alvedor.ServiceInstaller
{
    internal static class ServiceNameResolver
    {
        /// <summary>
        /// The ServiceName of the installed service (its folder carries the company suffix) from its
        /// Appsettings.json or exe.config; null where none is installed.
        /// </summary>
        public static string ResolveServiceName(string serviceExe, string mandant)
        {
            var serviceRoot = ServiceFilesHelper.ServiceRootPathFor(serviceExe);
            if (!string.IsNullOrEmpty(mandant))
                serviceRoot += "_" + mandant;

            var serviceName = new ConfigurationEntry { ConfigPropertyName = "ServiceName" };
            var appsettings = Path.Combine(serviceRoot, "Appsettings.json");
            if (File.Exists(appsettings))
                return new AppsettingsJsonHelper(appsettings).ReadAppSettingsEntry(serviceName).ToString();

            var exeConfig = Path.Combine(serviceRoot, Path.GetFileName(serviceExe) + ".config");
            return File.Exists(exeConfig) ? (string)new ExeConfigHelper(exeConfig).ReadAppSettingsEntry(serviceName) : null;
        }
    }
}
