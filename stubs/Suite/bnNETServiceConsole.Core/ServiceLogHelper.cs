// Stand-in for the ERP suite's bnNETServiceConsole.Core.dll (the host program's library, not
// rebuilt): instead of the service console's database table, each record is written as one line
// with every property to ServiceConsole.log beside this assembly.
using System;
using System.IO;
using System.Linq;
using ALVEDOR.Verwaltung.ServiceConsole.bnNETServiceConsole.Core.DTO;

namespace ALVEDOR.Verwaltung.ServiceConsole.bnNETServiceConsole.Core.DTO
{
    public class DtoServiceLog
    {
        public string ServiceName { get; set; }
        public string Machine { get; set; }
        public string MachineIpAdresses { get; set; }
        public string AssemblyName { get; set; }
        public string Directory { get; set; }
        public DateTime TimeStamp { get; set; }
        public int? ProcessId { get; set; }
        public string Os { get; set; }
        public string UserName { get; set; }
        public int? AvailableDiskSpace { get; set; }
        public string Version { get; set; }
        public int? UpTimeSeconds { get; set; }
        public int? MemoryUsage { get; set; }
        public string LogDirectory { get; set; }
        public string LogLevel { get; set; }
        public string InfoText { get; set; }
        public byte? HeartBeatIntervalMinutes { get; set; }
        public bool? Busy { get; set; }
        public string ExecutingMandant { get; set; }
        public int LogLevelLines { get; set; }
        public int LogLevelWarnings { get; set; }
        public int LogLevelErrors { get; set; }
        public int LogLevelFatals { get; set; }
    }
}

namespace ALVEDOR.Verwaltung.ServiceConsole.bnNETServiceConsole.Core.Helpers
{
    public class ServiceLogHelper
    {
        public const string LogFileName = "ServiceConsole.log";

        public static string LogFilePath => Path.Combine(Path.GetDirectoryName(typeof(ServiceLogHelper).Assembly.Location), LogFileName);

        public bool IsDatabaseSupported() => true;

        public void InsertUpdateAtDatabase(DtoServiceLog serviceLog, string bnWinStyleConnectionstring)
        {
            var fields = typeof(DtoServiceLog).GetProperties().Select(p => p.Name + "=" + p.GetValue(serviceLog));
            var line = "Connection=" + bnWinStyleConnectionstring.Split('|').Take(3).Aggregate((a, b) => a + "|" + b) + ";" + string.Join(";", fields);
            lock (typeof(ServiceLogHelper))
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
        }
    }
}
