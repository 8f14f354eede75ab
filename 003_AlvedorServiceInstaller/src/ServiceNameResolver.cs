using System.IO;
using System.Xml.Linq;
using System.Linq;
using Newtonsoft.Json.Linq;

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

            var appsettings = Path.Combine(serviceRoot, "Appsettings.json");
            if (File.Exists(appsettings))
                return (string)JObject.Parse(File.ReadAllText(appsettings))["ServiceName"];

            var exeConfig = Path.Combine(serviceRoot, Path.GetFileName(serviceExe) + ".config");
            if (!File.Exists(exeConfig))
                return null;

            return XDocument.Load(exeConfig).Descendants("appSettings").Elements("add")
                .FirstOrDefault(e => (string)e.Attribute("key") == "ServiceName")?.Attribute("value")?.Value;
        }
    }
}
