/*
 * Implements the logging contract by passing each call to an NLog Logger fetched by name, mapping
 * each method to the matching NLog level and handing over message templates and parameters
 * unchanged. ChangeLogger can replace the wrapped logger at any time, and after that every log
 * call, GetLoggerName and GetLogFactory use the new one.
 */
using System;
using System.Diagnostics;
using NLog;
using LogManager = NLog.LogManager;
using ALVEDOR.Logging.Contracts;

namespace ALVEDOR.Logging
{
    public class NLogBasedLogger : ILogger
    {
        private Logger _logger;
        public LogFactory GetLogFactory()
        {
            return _logger.Factory;
        }

        public string GetLoggerName()
        {
            return _logger.Name;
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these thin wrappers rather than into
        /// them.
        /// </summary>
        [DebuggerStepThrough]
        public NLogBasedLogger(string loggerName)
        {
            _logger = LogManager.GetLogger(loggerName);
        }

        [DebuggerStepThrough]
        public void LogTrace(string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Trace, message, parameters);
        }

        [DebuggerStepThrough]
        public void LogInfo(string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Info, message, parameters);
        }

        [DebuggerStepThrough]
        public void LogDebug(string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Debug, message, parameters);
        }

        [DebuggerStepThrough]
        public void LogWarning(string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Warn, message, parameters);
        }

        [DebuggerStepThrough]
        public void LogWarning(Exception ex, string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Warn, ex, message, parameters);
        }

        /// <summary>
        /// Replaces the field with the NLog logger for the new name. LoggerInformation instances
        /// built earlier from this object keep the name they read when they were created.
        /// </summary>
        public void ChangeLogger(string loggerName)
        {
            _logger = LogManager.GetLogger(loggerName);
        }

        [DebuggerStepThrough]
        public void LogError(string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Error, message, parameters);
        }

        [DebuggerStepThrough]
        public void LogError(Exception ex, string message, params object[] parameters)
        {
            _logger.Log(LogLevel.Error, ex, message, parameters);
        }
    }
}
