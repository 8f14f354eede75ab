/*
 * Builds a DtoServiceLog snapshot of the running service: host name, IPv4 addresses, assembly name
 * and file version, working directory, process id, OS and user, free disk space, memory use and
 * uptime. It adds the caller's logging settings and info text. The two overloads differ only in
 * one value, a heartbeat interval in minutes or a busy flag, passed in the same position. The
 * helpers return whole units, and the disk and memory helpers fall back to 0 where a value can't
 * be read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole
{
  public class ServiceLogCreator
  {
    private readonly IServiceBasicsLogger _logger;

    public ServiceLogCreator(IServiceBasicsLogger logger)
    {
      _logger = logger;
    }

    public DtoServiceLog CreateServiceLog(Assembly assembly, string serviceDisplayName, byte heartBeatIntervalMinutes, string executingMandant, string logDirectory, string logLevel, int logLevelLines, int logLevelWarnings, int logLevelErrors, int logLevelFatals, string infoText)
    {
      _logger.LogTrace("ServiceLogCreator.CreateServiceLog(....)");

      var diskSpace = GetDiskSpace();
      var memUsage = GetMemoryUsage();
      var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
      var assemblyName = assembly.GetName().Name;
      var processId = Process.GetCurrentProcess().Id;
      // Both times are in UTC before subtracting, and the result is truncated to whole seconds, so
      // 90.7 seconds becomes 90.
      var uptimeSeconds = (int)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalSeconds;
      var localIP = GetLocalIpAddresses();

      return new DtoServiceLog(serviceDisplayName, Environment.MachineName, localIP, assemblyName, Environment.CurrentDirectory, processId, Environment.OSVersion.ToString(),
        Environment.UserName, diskSpace, fileVersion.FileVersion, uptimeSeconds, memUsage, logDirectory, logLevel, infoText, heartBeatIntervalMinutes, executingMandant, logLevelLines, logLevelWarnings, logLevelErrors, logLevelFatals);
    }

    public DtoServiceLog CreateServiceLog(Assembly assembly, string serviceDisplayName, bool busy, string executingMandant, string logDirectory, string logLevel, int logLevelLines, int logLevelWarnings, int logLevelErrors, int logLevelFatals, string infoText)
    {
      _logger.LogTrace("ServiceLogCreator.CreateServiceLog(..)");

      var diskSpace = GetDiskSpace();
      var memUsage = GetMemoryUsage();
      var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
      var assemblyName = assembly.GetName().Name;
      var processId = Process.GetCurrentProcess().Id;
      var uptimeSeconds = (int)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalSeconds;
      var localIP = GetLocalIpAddresses();

      return new DtoServiceLog(serviceDisplayName, Environment.MachineName, localIP, assemblyName, Environment.CurrentDirectory, processId, Environment.OSVersion.ToString(),
        Environment.UserName, diskSpace, fileVersion.FileVersion, uptimeSeconds, memUsage, logDirectory, logLevel, infoText, busy, executingMandant, logLevelLines, logLevelWarnings, logLevelErrors, logLevelFatals);
    }

    private int GetDiskSpace()
    {
      _logger.LogTrace("ServiceLogCreator.GetDiskSpace()");

      // Matches the drive whose root name equals the root of the working directory, such as C:\.
      var diskSpaceDrive = DriveInfo.GetDrives().FirstOrDefault(dr => dr.RootDirectory.Name == Path.GetPathRoot(Environment.CurrentDirectory));
      if (diskSpaceDrive == null) return 0;

      // Free space in whole GiB, truncated: 5,500,000,000 bytes gives 5.
      return (int)(diskSpaceDrive.AvailableFreeSpace / 1024 / 1024 / 1024);
    }

    private int GetMemoryUsage()
    {
      _logger.LogTrace("ServiceLogCreator.GetMemoryUsage()");

      try
      {
        var ownProcess = Process.GetCurrentProcess();
        // Private bytes in whole MiB; any failure reading them yields 0.
        return (int)(ownProcess.PrivateMemorySize64 / 1024 / 1024);
      }
      catch
      {
        return 0;
      }
    }

    private string GetLocalIpAddresses()
    {
      _logger.LogTrace("ServiceLogCreator.GetLocalIpAddresses()");

      // Unlike the disk and memory helpers, this has no catch, so a failing DNS lookup propagates
      // to CreateServiceLog.
      var host = Dns.GetHostEntry(Dns.GetHostName());
      var ret = "";
      var delimiter = "; ";

      foreach (var ip in host.AddressList)
      {
        // Only IPv4 addresses are listed; IPv6 entries are skipped.
        if (ip.AddressFamily == AddressFamily.InterNetwork)
        {
          ret = ret + ip + delimiter;
        }
      }

      return ret.TrimEnd(delimiter.ToCharArray());
    }
  }
}
