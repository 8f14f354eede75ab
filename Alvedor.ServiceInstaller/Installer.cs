/*
 * Carries out the steps of replacing a Windows service from an unpacked package.
 * RemoveExistingService removes the service through sc, RemoveExistingFiles deletes the service
 * folder, CopyFiles rebuilds the layout under TempDir inside the service path, and InstallService
 * creates the service again through sc. The class keeps no state between calls, so the caller sets
 * the order. Installing before copying would point sc, and the runtime install for a .NET Core
 * service, at an executable that is not yet in place.
 */
using System.IO;
using ALVEDOR.Logging;

namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// Replaces an installed service by the unpacked package: removes the old service and files,
    /// copies the new files and creates the service through sc.
    /// </summary>
    internal class Installer
    {
        private readonly ServiceFilesHelper _filesHelper;
        private readonly string _servicePath;
        private readonly ILogger _logger;
        private readonly bool _isDotNetCore;
        private readonly string _mandant;
        private readonly ServiceConfiguration.ServiceConfiguration _serviceConfiguration;

        /// <summary>
        /// This is where the copied executable lies. Both the runtime install and sc are given this
        /// path, so it only exists once CopyFiles has run.
        /// </summary>
        private string ServiceExePath => Path.Combine(_servicePath, _serviceConfiguration.ServiceExeFileName);

        public Installer(ServiceFilesHelper filesHelper, string servicePath, ILogger logger, bool isDotNetCore, string mandant, ServiceConfiguration.ServiceConfiguration serviceConfiguration)
        {
            _filesHelper = filesHelper;
            _servicePath = servicePath;
            _logger = logger;
            _isDotNetCore = isDotNetCore;
            _mandant = mandant;
            _serviceConfiguration = serviceConfiguration;
        }

        public void RemoveExistingService()
        {
            var output = new ScCommandHelper(_serviceConfiguration.ServiceExeFileName, _mandant, _logger).DeInstallWindowsService();
            _logger.LogInfo(output);
        }

        public void RemoveExistingFiles()
        {
            // A first install finds no folder and removes nothing. Otherwise the delete is
            // recursive, so files that are not in the package are lost too.
            if (!Directory.Exists(_servicePath)) return;
            _logger.LogInfo("Entferne '" + _servicePath + "'");
            Directory.Delete(_servicePath, true);
        }

        public void CopyFiles()
        {
            _logger.LogInfo("Kopiere Dateien nach '" + _servicePath + "'");
            foreach (var source in Directory.GetFiles(_filesHelper.TempDir, "*", SearchOption.AllDirectories))
            {
                // Each file's path relative to TempDir is rebuilt under the service path. With
                // TempDir C:\t and source C:\t\bin\a.dll, the substring is \bin\a.dll and the trim
                // gives bin\a.dll. The trim also covers a TempDir given with a trailing separator.
                var target = Path.Combine(_servicePath, source.Substring(_filesHelper.TempDir.Length).TrimStart(Path.DirectorySeparatorChar));
                // File.Copy does not create folders, so each file's subfolder is made first.
                // Overwrite true lets the copy succeed over files still present.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
            }
        }

        public void InstallService(bool startAfterInstall) => InstallService(startAfterInstall, null, null);

        public void InstallService(bool startAfterInstall, string username, string password)
        {
            // The runtime is installed before sc creates the service, so a service started right
            // after install finds it.
            if (_isDotNetCore)
                new dotnetHelper().InstallRequiredRuntime(ServiceExePath);

            new ScCommandHelper(_serviceConfiguration.ServiceExeFileName, _mandant, _logger)
                .InstallWindowsService(ServiceExePath, _serviceConfiguration, startAfterInstall, username, password);
        }
    }
}
