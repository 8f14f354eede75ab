using System;
using System.IO;
using System.IO.Compression;
using ALVEDOR.Logging;

namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// The service's package (a zip named after the service exe, beside the installer), unpacked to
    /// a temporary folder that Dispose removes.
    /// </summary>
    internal class ServiceFilesHelper : IDisposable
    {
        private readonly ILogger _logger;
        private readonly string _serviceExeFileName;
        private string _packagePath;

        public string TempDir { get; private set; }

        /// <summary>
        /// The unpacked service's Appsettings.json where there is one, else its exe.config.
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                var appsettings = Path.Combine(TempDir, "Appsettings.json");
                return File.Exists(appsettings) ? appsettings : Path.Combine(TempDir, _serviceExeFileName + ".config");
            }
        }

        public string ServiceRootPath => ServiceRootPathFor(_serviceExeFileName);

        public ServiceFilesHelper(ILogger logger, string serviceExeFileName)
        {
            _logger = logger;
            _serviceExeFileName = serviceExeFileName;
        }

        /// <summary>
        /// The folder a service is installed into: ALVEDOR\&lt;service&gt; under Program Files.
        /// </summary>
        public static string ServiceRootPathFor(string serviceExeFileName)
            => Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "ALVEDOR", Path.GetFileNameWithoutExtension(serviceExeFileName));

        public void DetectInstallationSourcePackage()
        {
            _packagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(_serviceExeFileName) + ".zip");
            if (!File.Exists(_packagePath))
                throw new FileNotFoundException("Installationspaket nicht gefunden: " + _packagePath);
            _logger.LogInfo("Installationspaket: '" + _packagePath + "'");
        }

        public void UnzipFilesToTempDir()
        {
            TempDir = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(_serviceExeFileName) + "_" + Guid.NewGuid().ToString("N"));
            ZipFile.ExtractToDirectory(_packagePath, TempDir);
            _logger.LogInfo("Installationspaket entpackt nach '" + TempDir + "'");
        }

        public void Dispose()
        {
            if (TempDir != null && Directory.Exists(TempDir))
                Directory.Delete(TempDir, true);
        }
    }
}
