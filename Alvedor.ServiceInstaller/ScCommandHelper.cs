/*
 * Installs and removes a Windows service by running the sc command-line tool and reading its
 * output, with a ServiceController used to stop and start the service. Uninstalling needs the
 * service name found by the constructor, while installing takes the name, display name and
 * description from a ServiceConfiguration. Installing runs create, then description, then an
 * optional account config, and finally an optional start; each sc step's output is logged and
 * checked before the next step runs. All values placed into sc arguments are wrapped in quotes
 * after EscapeArgument.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Alvedor.ServiceInstaller.ServiceConfiguration;

namespace Alvedor.ServiceInstaller;

class ScCommandHelper
{
  private readonly ALVEDOR.Logging.ILogger _logger;
  /// <summary>
  /// Stays null when no service name is resolved, in which case DeInstallWindowsService does
  /// nothing and StartService creates one on demand.
  /// </summary>
  private ServiceController? _serviceController;

  public ScCommandHelper(string serviceExe, string mandant, ALVEDOR.Logging.ILogger logger)
  {
    _logger = logger;

    // Use ServiceNameResolver to get the actual service name from config file
    var serviceName = ServiceNameResolver.ResolveServiceName(serviceExe, mandant);
    if (!string.IsNullOrEmpty(serviceName))
      _serviceController = new ServiceController(serviceName);
  }

  /// <summary>
  /// Stops the service first and then runs "sc delete". Returns sc's output without checking it for
  /// failure words as the install steps do, or "" when no service name was resolved.
  /// </summary>
  public string DeInstallWindowsService()
  {
    if (_serviceController == null)
      return "";

    _logger.LogInfo("Deinstalliere Service serviceName:{serviceName}", _serviceController.ServiceName);

    StopService();

    using var process = new Process
    {
      StartInfo =
      {
        RedirectStandardOutput = true,
        FileName = "sc",
        Arguments = "delete \"" + EscapeArgument(_serviceController.ServiceName) + "\"",
        UseShellExecute = false
      }
    };
    process.Start();
    // The output is read to the end before waiting, so sc cannot block on a full output pipe. The
    // wait is then capped at 15000 ms.
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit(15000);

    return output;
  }

  /// <summary>
  /// Installiert einen neuen Windows-Dienst
  /// </summary>
  /// <param name="sourcePath">Pfad zur Service .exe-Datei</param>
  private void InstallWindowsService(string sourcePath, string serviceName, string displayName, string description, bool startAfterInstall, string? username = null, string? password = null)
  {
    _logger.LogInfo("Installiere Service serviceName:{serviceName}, displayName:{displayName}, description:{description}", serviceName, displayName, description);
    Process proc;
    string output;

    // Installation mittels sc.exe
    var procStartInfo = new ProcessStartInfo
    {
      RedirectStandardOutput = true,
      FileName = "sc",
      Arguments = "create \"" + EscapeArgument(serviceName) + "\" binpath= \"" + EscapeArgument(sourcePath) + "\" displayname= \"" + EscapeArgument(displayName) + "\" start= delayed-auto",
      UseShellExecute = false
    };
    // The create step registers the service with delayed automatic start. sc expects a space after
    // each "name=" option, which is why the argument string is built that way.
    proc = new Process
    {
      StartInfo = procStartInfo
    };

    proc.Start();
    output = proc.StandardOutput.ReadToEnd();
    proc.WaitForExit(15000);
    proc.Dispose();
    _logger.LogInfo(output);
    // sc reports failures in its output text rather than through an exception here, so the output
    // is searched case-insensitively for "error", "exception" or "failed" (as in "CreateService
    // FAILED 1073") and rethrown with the full text.
    if (output.ToLower().Contains("error") || output.ToLower().Contains("exception") || output.ToLower().Contains("failed"))
      throw new Exception(output);

    // Description
    procStartInfo = new ProcessStartInfo
    {
      RedirectStandardOutput = true,
      FileName = "sc",
      Arguments = "description  \"" + EscapeArgument(serviceName) + "\" \"" + EscapeArgument(description) + "\"",
      UseShellExecute = false
    };
    proc = new Process
    {
      StartInfo = procStartInfo
    };
    // Sets the description in a second sc call. Its output is checked with the same three failure
    // words as the create step.
    proc.Start();
    output = proc.StandardOutput.ReadToEnd();
    _logger.LogInfo(output);
    proc.WaitForExit(15000);
    proc.Dispose();
    if (output.ToLower().Contains("error") || output.ToLower().Contains("exception") || output.ToLower().Contains("failed"))
      throw new Exception(output);

    // The account is changed only for a non-empty username. A null password is sent as an empty
    // quoted string, because EscapeArgument returns "" for null.
    if (!string.IsNullOrEmpty(username))
    {
      // Login with another Account
      procStartInfo = new ProcessStartInfo
      {
        RedirectStandardOutput = true,
        FileName = "sc",
        Arguments = "config \"" + EscapeArgument(serviceName) + "\" obj= \"" + EscapeArgument(username) + "\" password= \"" + EscapeArgument(password) + "\"",
        UseShellExecute = false
      };
      proc = new Process
      {
        StartInfo = procStartInfo
      };
      proc.Start();
      output = proc.StandardOutput.ReadToEnd();
      _logger.LogInfo(output);
      proc.WaitForExit(15000);
      proc.Dispose();

      if (output.ToLower().Contains("error") || output.ToLower().Contains("exception") || output.ToLower().Contains("failed"))
        throw new Exception(output);
    }

    // Starting comes last, so the service runs only after its description and account are in
    // place.
    if (startAfterInstall)
      StartService(serviceName);
  }

  /// <summary>
  /// Doubles any backslashes before a quote and escapes the quote, so a"b becomes a\"b. It also
  /// doubles trailing backslashes, so C:\dir\ becomes C:\dir\\ and does not escape the closing
  /// quote added by the caller.
  /// </summary>
  private static string EscapeArgument(string? value)
  {
    if (string.IsNullOrEmpty(value))
      return value ?? "";

    var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
    return Regex.Replace(escaped, @"(\\+)$", "$1$1");
  }

  private void StopService()
  {
    // CanStop is false for a service that is not running, so nothing happens then. Otherwise the
    // wait has no timeout and lasts until the service reports Stopped.
    if (_serviceController?.CanStop == true)
    {
      // Service anhalten
      _serviceController?.Stop();
      _serviceController?.WaitForStatus(ServiceControllerStatus.Stopped);
    }
  }

  private void StartService(string serviceName)
  {
    // Reuses the controller from the constructor if there is one. Otherwise it creates a
    // controller for the name that was just installed.
    _serviceController ??= new ServiceController(serviceName);
    _serviceController.Start();
    // A service that stops again while starting never reports Running: the wait ends after 30 seconds
    // with a TimeoutException, which the installer reports as a failed installation.
    _serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
  }

  /// <summary>
  /// Uses the first configuration entry of each type as name, display name and description. First
  /// throws InvalidOperationException if any of the three entries is absent.
  /// </summary>
  public void InstallWindowsService(string path, ServiceConfiguration.ServiceConfiguration serviceConfiguration, bool startAfterInstall, string? username = null, string? password = null)
  {
    InstallWindowsService(
          path,
          serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceName)).InitialValue,
          serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceDisplayName)).InitialValue,
          serviceConfiguration.ConfigurationEntries.First(x => x.Type == typeof(ServiceDescription)).InitialValue,
          startAfterInstall,
          username,
          password);
  }
}
