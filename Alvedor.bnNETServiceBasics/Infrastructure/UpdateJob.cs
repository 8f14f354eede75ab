/*
 * Quartz job that downloads an updater package, unpacks it into a scratch folder and launches the
 * updater as a separate process. It first drops the one-shot startup trigger, stops if updates are
 * disabled, and then picks a writable data folder by probing CommonApplicationData, falling back
 * to LocalApplicationData. The updater gets its instructions through a JSON file written next to
 * its executable, holding this process's ID, executable path, service name and version. Only the
 * download-to-launch part sits in a catch that logs and returns; errors while preparing the folder
 * reach the scheduler.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Alvedor.bnNETServiceBasics.HttpConnect.Contract;
using Alvedor.bnNETServiceBasics.HttpConnect.Contract.ValueObjects;
using Alvedor.bnNETServiceBasics.Infrastructure.Contracts;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Newtonsoft.Json;
using Quartz;
using System.Diagnostics;
using Alvedor.bnNETServiceBasics.Helper;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
	[DisallowConcurrentExecution]
	internal class UpdateJob : IAlvedorJob
	{
		private readonly IServiceBasicsLogger _logger;
		private readonly IHttpConnect _httpConnect;
		private readonly IWindowsServiceSettings _windowsServiceSettings;
		private readonly IUpdaterSettings _updaterSettings;
		private readonly WindowsServiceHelper _windowsServiceHelper;

		private const string UpdaterConfigurationFileName = "UpdaterConfiguration.json";

		public ILifetimeScope LifetimeScope { get; set; }


		public UpdateJob(IServiceBasicsLogger logger, IHttpConnect httpConnect,
			IWindowsServiceSettings windowsServiceSettings, IUpdaterSettings updaterSettings, WindowsServiceHelper windowsServiceHelper)
		{
			_updaterSettings = updaterSettings;
			_windowsServiceHelper = windowsServiceHelper;
			_logger = logger;
			_httpConnect = httpConnect;
			_windowsServiceSettings = windowsServiceSettings;
		}
		
		public async Task Execute(IJobExecutionContext context)
		{
			_logger.LogTrace("{Method} ({@context})", nameof(Execute), context);

			// The startup trigger's name marks the first run after service start; unscheduling it
			// here makes that trigger fire only once, while the nightly trigger stays.
			if (context.Trigger.Key.Name == UpdateServiceControl.StartupUpdateTryingTriggerId)
			{
				await context.Scheduler.UnscheduleJob(context.Trigger.Key).ConfigureAwait(false);
				_logger.LogInfo("StartupUpdateTryingTrigger Removed");
			}

			if (_updaterSettings.DisableUpdate)
			{
				_logger.LogWarning("Automatisches Update ist deaktiviert.");
				return;
			}

			//Dateipfadeinstellungen aus Konfigurationen
			// Path.Combine, not backslashes: the updater is started in this folder, and Mono's process start maps no backslashes
			var programdataSubDirectory = Path.Combine("ALVEDOR Informationssysteme GmbH", _windowsServiceSettings.ServiceName + ".Updater");
			var updaterZipFileName = _updaterSettings.UpdaterAsseblyName + ".zip";
			var updaterExeFileName = _updaterSettings.UpdaterAsseblyName + ".exe";
			var targetFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), programdataSubDirectory);

			//Berechtigungen prüfen
			string probingPath = null;

			// Local function that switches targetFolderPath to the per-user LocalApplicationData
			// folder; it shares probingPath and targetFolderPath with the method through closure.
			void UseLocalApplicationDataFolder()
			{
				_logger.LogWarning("Zugriff auf {0} nicht erlaubt.", probingPath);
				//Falls keine Rechte auf C:\ProgramData nutze C:\Users\<User>\AppData\Local 
				// ReSharper disable once AssignNullToNotNullAttribute
				targetFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), programdataSubDirectory);
			}

			try
			{
				// Write access is proven by actually creating and deleting a file; a failed create
				// lands in the catch and triggers the fallback.
				probingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "test.tmp");
				using (var fs = File.Create(probingPath)) { };
				if (File.Exists(probingPath))
					File.Delete(probingPath);
				else
					UseLocalApplicationDataFolder();
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Zugriff auf {0} fehlgeschlagen!", probingPath);
				UseLocalApplicationDataFolder();
			}

			var directoryInfo = new DirectoryInfo(targetFolderPath);
			if (!directoryInfo.Exists)
			{
				directoryInfo.Create();
			}
			// Clearing old files matters because ZipFile.ExtractToDirectory throws if an extracted
			// file already exists; only top-level files are deleted.
			directoryInfo.GetFiles().ToList().ForEach(fileInfo => fileInfo.Delete());

			try
			{
				_logger.LogInfo("Downloading {UpdaterZipFileName} to {targetFolderPath}...", updaterZipFileName, targetFolderPath);
				var targetFilename = Path.Combine(targetFolderPath, updaterZipFileName);

				_httpConnect.AuthorizeBasic();

				await _httpConnect
					.GetFileAsync(_updaterSettings.OnlineUpdateUrl, _updaterSettings.UpdaterSourceDirectory,
						updaterZipFileName, targetFilename).ConfigureAwait(false);

				_logger.LogInfo("Download completed ({UpdaterZipFileName} to {targetFolderPath}).", updaterZipFileName, targetFolderPath);

				ZipFile.ExtractToDirectory(targetFilename, targetFolderPath);

				_logger.LogInfo("{targetFilename} extracted to {targetFolderPath}...", targetFilename, targetFolderPath);

				var serviceFilename = Assembly.GetEntryAssembly()?.Location;
				_logger.LogTrace("EntryAssembly: " + serviceFilename);
				if (serviceFilename != null)
				{
					_logger.LogInfo("Update wird gestartet");

					// The updater is given an .exe path even when the entry assembly is a .dll.
					serviceFilename = serviceFilename.Replace(".dll", ".exe");

					var processId = Process.GetCurrentProcess().Id;
					var updaterExe = Path.Combine(targetFolderPath, updaterExeFileName);
					
					// When the running service's name cannot be resolved, the configured
					// ServiceName is used instead.
					var serviceName = _windowsServiceHelper.ResolveMyServiceName();
					if (serviceName == null)
					{
						serviceName = _windowsServiceSettings.ServiceName;
						_logger.LogWarning("Using Servicename '" + serviceName + "' from settings.");
					}

					var updaterConfig = new UpdaterConfiguration()
					{
						ProcessId = processId,
						ServiceFileName = serviceFilename,
						ServiceName = serviceName,
						ServiceVersion = Version.Parse(FileVersionInfo.GetVersionInfo(serviceFilename).FileVersion ?? "0.0.0.0"),
						OnlineUpdateUrl = _updaterSettings.OnlineUpdateUrl,
						ServiceUpdateSourceDirectory = _updaterSettings.ServiceUpdateSourceDirectory,
						UseBetaVersion = _updaterSettings.UseBetaVersion
					};
					var updaterArgument = JsonConvert.SerializeObject(updaterConfig);
					// The file is written before the process starts, so it already exists when the
					// updater begins with targetFolderPath as its working directory.
					File.WriteAllText(Path.Combine(targetFolderPath, UpdaterConfigurationFileName), updaterArgument);

					_logger.LogInfo("Starting {updaterExe}", updaterExe);
					var processStartInfo = new ProcessStartInfo
					{
						FileName = updaterExe,
                        WorkingDirectory = targetFolderPath
                    };
					// The process handle is released right away; the job does not wait for the
					// updater to finish.
					Process.Start(processStartInfo)?.Dispose();
				}
			}
			catch (Exception e)
			{
				// Failures in this block are only logged, so the scheduler sees this run as
				// successful.
				_logger.LogError(e, e.Message);
			}
		}

	}


}
