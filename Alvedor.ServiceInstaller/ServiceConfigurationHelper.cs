/*
 * Reads the service settings from ServiceConfiguration.json in the application's base folder, not
 * the working directory, and deserializes them with Json.NET. A missing file makes
 * File.ReadAllText throw.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Alvedor.ServiceInstaller
{
    internal class ServiceConfigurationHelper
    {
        public const string FileName = "ServiceConfiguration.json";

        /// <summary>
        /// The service configuration from ServiceConfiguration.json beside the installer.
        /// </summary>
        public ServiceConfiguration.ServiceConfiguration Read()
            => JsonConvert.DeserializeObject<ServiceConfiguration.ServiceConfiguration>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName)));
    }
}
