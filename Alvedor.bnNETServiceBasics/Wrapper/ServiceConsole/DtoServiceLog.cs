/*
 * Carries one status record of a running service: identity, host and process data, resource
 * figures, log settings and four log counters. Two short constructors stamp the record with
 * DateTime.Now and forward to the full one, which only copies its arguments into settable
 * properties. The short forms differ only in their sixteenth parameter, a byte heartbeat interval
 * or a bool busy flag, and each leaves the other value null.
 */
using System;

namespace Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole
{
    /// <summary>
    /// There is no parameterless constructor, so a record has to be built through one of the three
    /// below, though every property can be changed afterwards.
    /// </summary>
    public class DtoServiceLog
    {
        public string ServiceName { get; set; }
        public string Machine { get; set; }
        public string MachineIpAdresses { get; set; }
        public string AssemblyName { get; set; }
        public string Directory { get; set; }
        /// <summary>
        /// Filled with DateTime.Now, in local time, by the two short constructors, or with the
        /// caller's value by the full one.
        /// </summary>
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
        /// <summary>
        /// HeartBeatIntervalMinutes and Busy are nullable so a record can carry just one of them;
        /// neither short constructor sets both.
        /// </summary>
        public byte? HeartBeatIntervalMinutes { get; set; }
        public bool? Busy { get; set; }
        public string ExecutingMandant { get; set; }
        public int LogLevelLines { get; set; }
        public int LogLevelWarnings { get; set; }
        public int LogLevelErrors { get; set; }
        public int LogLevelFatals { get; set; }

        /// <summary>
        /// Heartbeat form: passes the byte as HeartBeatIntervalMinutes and null for Busy. Since
        /// byte versus bool at this position is the only difference from the next constructor, the
        /// argument's type decides the overload, so a literal true picks the busy form.
        /// </summary>
        public DtoServiceLog(
            string serviceName,
            string machine,
            string machineIp,
            string assemblyName,
            string directory,
            int? processId,
            string os,
            string userName,
            int? availableDiskSpace,
            string version,
            int? upTimeSeconds,
            int? memoryUsage,
            string logDirectory,
            string logLevel,
            string infoText,
            byte heartBeatIntervalMinutes,
            string executingMandant, 
            int logLevelLines, 
            int logLevelWarnings, 
            int logLevelErrors, 
            int logLevelFatals) 
            : this(
            DateTime.Now,
            serviceName,
            machine,
            machineIp,
            assemblyName,
            directory,
            processId,
            os,
            userName,
            availableDiskSpace,
            version,
            upTimeSeconds,
            memoryUsage,
            logDirectory,
            logLevel,
            infoText,
            heartBeatIntervalMinutes,
            null,
            executingMandant,
            logLevelLines,
            logLevelWarnings,
            logLevelErrors,
            logLevelFatals)
        {
        }

        /// <summary>
        /// Busy form: passes null for HeartBeatIntervalMinutes and the flag as Busy, also stamping
        /// the current local time.
        /// </summary>
        public DtoServiceLog(
            string serviceName,
            string machine,
            string machineIp,
            string assemblyName,
            string directory,
            int? processId,
            string os,
            string userName,
            int? availableDiskSpace,
            string version,
            int? upTimeSeconds,
            int? memoryUsage,
            string logDirectory,
            string logLevel,
            string infoText,
            bool busy,
            string executingMandant, 
            int logLevelLines, 
            int logLevelWarnings, 
            int logLevelErrors, 
            int logLevelFatals) 
            : this(
            DateTime.Now,
            serviceName,
            machine,
            machineIp,
            assemblyName,
            directory,
            processId,
            os,
            userName,
            availableDiskSpace,
            version,
            upTimeSeconds,
            memoryUsage,
            logDirectory,
            logLevel,
            infoText,
            null,
            busy,
            executingMandant,
            logLevelLines,
            logLevelWarnings,
            logLevelErrors,
            logLevelFatals)
        {
        }

        /// <summary>
        /// Full constructor with an explicit timestamp and both optional values, either of which
        /// may be null; it does no validation and stores every argument unchanged.
        /// </summary>
        public DtoServiceLog(
            DateTime timeStamp,
            string serviceName,
            string machine,
            string machineIp,
            string assemblyName,
            string directory,
            int? processId,
            string os,
            string userName,
            int? availableDiskSpace,
            string version,
            int? upTimeSeconds,
            int? memoryUsage,
            string logDirectory,
            string logLevel,
            string infoText,
            byte? heartBeatIntervalMinutes,
            bool? busy,
            string executingMandant, 
            int logLevelLines, 
            int logLevelWarnings, 
            int logLevelErrors, 
            int logLevelFatals)
        {
            LogLevelLines = logLevelLines;
            LogLevelWarnings = logLevelWarnings;
            LogLevelErrors = logLevelErrors;
            LogLevelFatals = logLevelFatals;
            TimeStamp = timeStamp;
            ServiceName = serviceName;
            Machine = machine;
            // The parameter machineIp fills MachineIpAdresses, whose name differs.
            MachineIpAdresses = machineIp;
            AssemblyName = assemblyName;
            Directory = directory;
            ProcessId = processId;
            Os = os;
            UserName = userName;
            AvailableDiskSpace = availableDiskSpace;
            Version = version;
            UpTimeSeconds = upTimeSeconds;
            MemoryUsage = memoryUsage;
            LogDirectory = logDirectory;
            LogLevel = logLevel;
            InfoText = infoText;
            HeartBeatIntervalMinutes = heartBeatIntervalMinutes;
            Busy = busy;
            ExecutingMandant = executingMandant;
        }
    }
}
