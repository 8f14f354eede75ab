/*
 * Lets the service use a DTO class and a helper class from a separately loaded assembly without a
 * compile-time reference. The constructor instantiates both classes through AlvedorClassWrapper
 * once the base reports the assembly loaded. InsertUpdateAtDatabase copies a local DtoServiceLog
 * field by field into the external DTO through write-only private properties that forward to
 * SetProperty. It then hands that DTO and a connection string to the helper's
 * InsertUpdateAtDatabase. While the assembly is not loaded both wrappers stay null, and each
 * public method returns early or skips them.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;

namespace Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole
{
    public class ServiceConsoleCoreWrapper : AlvedorAssemblyWrapper
    {
        /// <summary>
        /// Both wrappers are created once and live as long as this object; the same external DTO
        /// instance is reused and overwritten on every insert.
        /// </summary>
        private readonly AlvedorClassWrapper _serviceLogHelper;
        private readonly AlvedorClassWrapper _dtoServiceLog;

        /// <summary>
        /// Each write-only property forwards to SetProperty under its own name, so that name must
        /// equal the external DTO's property exactly. Every assignment costs a reflective lookup
        /// plus a set, and nullable values arrive boxed as their underlying type or as null.
        /// </summary>
        private string ServiceName { set => _dtoServiceLog.SetProperty(nameof(ServiceName), value); }
        private string Machine { set => _dtoServiceLog.SetProperty(nameof(Machine), value); }
        private string MachineIpAdresses { set => _dtoServiceLog.SetProperty(nameof(MachineIpAdresses), value); }
        private string AssemblyName { set => _dtoServiceLog.SetProperty(nameof(AssemblyName), value); }
        private string Directory { set => _dtoServiceLog.SetProperty(nameof(Directory), value); }
        private System.DateTime TimeStamp { set => _dtoServiceLog.SetProperty(nameof(TimeStamp), value); }
        private int? ProcessId { set => _dtoServiceLog.SetProperty(nameof(ProcessId), value); }
        private string Os { set => _dtoServiceLog.SetProperty(nameof(Os), value); }
        private string UserName { set => _dtoServiceLog.SetProperty(nameof(UserName), value); }
        private int? AvailableDiskSpace { set => _dtoServiceLog.SetProperty(nameof(AvailableDiskSpace), value); }
        private string Version { set => _dtoServiceLog.SetProperty(nameof(Version), value); }
        private int? UpTimeSeconds { set => _dtoServiceLog.SetProperty(nameof(UpTimeSeconds), value); }
        private int? MemoryUsage { set => _dtoServiceLog.SetProperty(nameof(MemoryUsage), value); }
        private string LogDirectory { set => _dtoServiceLog.SetProperty(nameof(LogDirectory), value); }
        private string LogLevel { set => _dtoServiceLog.SetProperty(nameof(LogLevel), value); }
        private string InfoText { set => _dtoServiceLog.SetProperty(nameof(InfoText), value); }
        private byte? HeartBeatIntervalMinutes { set => _dtoServiceLog.SetProperty(nameof(HeartBeatIntervalMinutes), value); }
        private bool? Busy { set => _dtoServiceLog.SetProperty(nameof(Busy), value); }
        private string ExecutingMandant { set => _dtoServiceLog.SetProperty(nameof(ExecutingMandant), value); }
        private int LogLevelLines { set => _dtoServiceLog.SetProperty(nameof(LogLevelLines), value); }
        private int LogLevelWarnings { set => _dtoServiceLog.SetProperty(nameof(LogLevelWarnings), value); }
        private int LogLevelErrors { set => _dtoServiceLog.SetProperty(nameof(LogLevelErrors), value); }
        private int LogLevelFatals { set => _dtoServiceLog.SetProperty(nameof(LogLevelFatals), value); }

        /// <summary>
        /// The early return leaves both wrappers null, which the DllLoaded checks in the other
        /// methods rely on. Class names are full type names, so a wrong one makes
        /// AlvedorClassWrapper throw and this constructor fails with it.
        /// </summary>
        public ServiceConsoleCoreWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings) : base(logger, basicServiceSettings, "bnNETServiceConsole.Core.dll")
        {
            Logger.LogTrace($"{nameof(ServiceConsoleCoreWrapper)}.CTOR({logger},{basicServiceSettings})");

            if (!DllLoaded)
            {
                Logger.LogWarning(DllName + " not loaded!");
                return;
            }

            _serviceLogHelper = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Verwaltung.ServiceConsole.bnNETServiceConsole.Core.Helpers.ServiceLogHelper");
            _dtoServiceLog = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Verwaltung.ServiceConsole.bnNETServiceConsole.Core.DTO.DtoServiceLog");
        }

        /// <summary>
        /// Every mapped property of the external DTO is rewritten before the call, so none of those
        /// fields keeps a value from an earlier call. TimeStamp is copied as well, so the stamp on
        /// the local record is kept. The connection string is masked in the trace, and a null one
        /// throws NullReferenceException in CallVoidMethod, which reads the type of every argument.
        /// </summary>
        public void InsertUpdateAtDatabase(DtoServiceLog serviceLog, string bnWinStyleConnectionstring)
        {
            Logger.LogTrace($"{nameof(ServiceConsoleCoreWrapper)}.{nameof(InsertUpdateAtDatabase)}({serviceLog}, ***)");

            if (!DllLoaded)
            {
                Logger.LogWarning(DllName + " not loaded! Abort inserting service console data.");
                return;
            }

            ServiceName = serviceLog.ServiceName;
            Machine = serviceLog.Machine;
            MachineIpAdresses = serviceLog.MachineIpAdresses;
            Directory = serviceLog.Directory;
            AssemblyName = serviceLog.AssemblyName;
            TimeStamp = serviceLog.TimeStamp;
            ProcessId = serviceLog.ProcessId;
            Os = serviceLog.Os;
            UserName = serviceLog.UserName;
            AvailableDiskSpace = serviceLog.AvailableDiskSpace;
            Version = serviceLog.Version;
            UpTimeSeconds = serviceLog.UpTimeSeconds;
            MemoryUsage = serviceLog.MemoryUsage;
            LogDirectory = serviceLog.LogDirectory;
            LogLevel = serviceLog.LogLevel;
            InfoText = serviceLog.InfoText;
            HeartBeatIntervalMinutes = serviceLog.HeartBeatIntervalMinutes;
            Busy = serviceLog.Busy;
            ExecutingMandant = serviceLog.ExecutingMandant;
            ProcessId = serviceLog.ProcessId;
            LogLevelLines = serviceLog.LogLevelLines;
            LogLevelWarnings = serviceLog.LogLevelWarnings;
            LogLevelErrors = serviceLog.LogLevelErrors;
            LogLevelFatals = serviceLog.LogLevelFatals;

            // The helper's method is matched by the runtime types of the external DTO and the
            // string, and exceptions it throws reach the caller wrapped in
            // TargetInvocationException.
            _serviceLogHelper.CallVoidMethod("InsertUpdateAtDatabase", _dtoServiceLog.WrappedInstance, bnWinStyleConnectionstring);
        }

        /// <summary>
        /// Returns false without touching the helper while the assembly is not loaded. Otherwise
        /// the method is looked up by name alone and invoked with no arguments, so it must take no
        /// parameters and return a bool for the cast to succeed.
        /// </summary>
        public bool IsDatabaseSupported()
        {
            Logger.LogTrace("ServiceConsoleCoreWrapper.IsDatabaseSupported()");

            if (!DllLoaded)
            {
                Logger.LogWarning(DllName + " not loaded! Abort database-check for service console support.");
                return false;
            }

            var methodInfo = _serviceLogHelper.WrappedType.GetMethod("IsDatabaseSupported");

            if (methodInfo == null)
            {
                throw new System.InvalidOperationException($"{DllName} - Method '{nameof(IsDatabaseSupported)}' not found in '{_serviceLogHelper.WrappedType}'.");
            }

            return (bool)methodInfo.Invoke(_serviceLogHelper.WrappedInstance, null);
        }

        /// <summary>
        /// Disposes the two class wrappers first and the base last; the null-conditional calls
        /// cover the case where the assembly was never loaded and the wrappers were never created.
        /// </summary>
        public override void Dispose()
        {
            Logger.LogTrace("ServiceConsoleCoreWrapper.Dispose()");

            _serviceLogHelper?.Dispose();
            _dtoServiceLog?.Dispose();

            base.Dispose();
        }
    }
}
