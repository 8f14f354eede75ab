/*
 * Finds the Windows service name of the running process by asking WMI for the Win32_Service entry
 * whose ProcessId matches the current process id. When that fails, it logs the error and returns
 * null.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Helper
{
  internal class WindowsServiceHelper
  {
    private readonly IServiceBasicsLogger _logger;

    public WindowsServiceHelper(IServiceBasicsLogger logger)
    {
      _logger = logger;
    }

    public string ResolveMyServiceName()
    {
      _logger.LogTrace("WindowsServiceHelper.ResolveMyServiceName()");

      try
      {
        var pid = Process.GetCurrentProcess().Id;
        var query = "SELECT * FROM Win32_Service where ProcessId = " + pid;
        using var searcher = new ManagementObjectSearcher(query);

        using var collection = searcher.Get();
        // When no service runs in this process the collection is empty, First throws, and the
        // catch turns that into null.
        return (string)collection.Cast<ManagementBaseObject>().First()["Name"];
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Could not resolve my servicename!");
        return null;
      }
    }
  }
}
