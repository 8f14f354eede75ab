using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace ALVEDOR.Logging
{
    /// <summary>
    /// provides all relevant information like log-level or logiles by logger_name
    /// </summary>
    public class LoggerInformation : ILoggerInformation
    {
        protected readonly Logger logger;

        /// <summary>
        /// Resolves the NLog logger by the wrapper's name, so both share the same configured
        /// logger.
        /// </summary>
        public LoggerInformation(ILogger logger) : this(logger.GetLoggerName())
        {
        }

        public LoggerInformation(string loggerName)
        {
            this.logger = LogManager.GetLogger(loggerName);
        }

        /// <returns>all full qualified directory names which are used in nlog.config as target-path</returns>
        public static IEnumerable<string> GetLogDirectories()
        {
            var directories = new List<string>();

            try
            {
                var targets = LogManager.Configuration.AllTargets
                                                            .Where(t => t is FileTarget)
                                                            .ToList();
                foreach (var target in targets)
                {
                    if (target is FileTarget fileTarget)
                    {
                        // Rendered with a null event, so layout parts that depend on the event may
                        // render differently than at write time.
                        directories.Add(Path.GetDirectoryName(fileTarget.FileName.Render(LogEventInfo.CreateNullEvent())));
                    }
                }

                return directories;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// returns the layout of the file-target used by this logger.
        /// </summary>
        public Layout GetCurrentLogLayout()
        {
            try
            {
                // A single wildcard file target takes precedence over a rule naming this logger
                // exactly.
                FileTarget logFileTarget = GetWildCardedLogFileTarget();
                if (logFileTarget != null)
                    return logFileTarget.Layout;

                // Only an exact pattern match on the logger name is considered; other patterns are
                // ignored and give a null layout.
                var loggingrule = LogManager.Configuration.LoggingRules
                                                            .FirstOrDefault(r => r.LoggerNamePattern.Equals(logger.Name));

                var fileTarget = loggingrule?.Targets.FirstOrDefault(t => t is FileTarget) as FileTarget;
                return fileTarget?.Layout;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the file target only when exactly one exists across all "*" rules; none or
        /// several, or no configuration loaded, give null.
        /// </summary>
        public static FileTarget GetWildCardedLogFileTarget()
        {
            if (LogManager.Configuration == null)
                return null;

            // step 1: get wildcarded LoggingRules
            var wildcardedLoggingRules = LogManager.Configuration.LoggingRules
                                                        .Where(r => r.LoggerNamePattern.Equals("*"));

            // step 2: get configured file-targets from that LoggingRules
            var wildcardedFileTargets = wildcardedLoggingRules
                                        .SelectMany(x => x.Targets
                                                          .Where(t => t is FileTarget)).ToList();

            if (!wildcardedFileTargets.Any() || wildcardedFileTargets.Count() > 1)
            {
                return null;
            }

            return wildcardedFileTargets.FirstOrDefault() as FileTarget;
        }

        /// <summary>
        /// returns the most important log-level to create a wildcarded log-filename.
        /// </summary>
        /// <returns>NLog.Loglevel</returns>
        private static LogLevel GetWildCardedLogFileLoglevel()
        {
            if (LogManager.Configuration == null)
                return null;

            // step 1: get wildcarded LoggingRules
            var wildcardedLoggingRules = LogManager.Configuration.LoggingRules
                                                        .Where(r => r.LoggerNamePattern.Equals("*"));

            // step 2: get configured file-targets from that LoggingRules
            var wildcardedFileTargets = wildcardedLoggingRules
                                        .SelectMany(x => x.Targets
                                                          .Where(t => t is FileTarget), (rl, tg) => new { rl.Levels, tg })
                                                          .Where(x => x.tg is FileTarget && x.Levels.Any()).ToList();

            // A rule that enables no levels (level Off) names no level; without any other, the
            // logger's own levels decide.
            if (!wildcardedFileTargets.Any())
            {
                return null;
            }

            return LogLevel.FromOrdinal(wildcardedFileTargets
                                        .Min(l => l.Levels.Min(lvl => lvl.Ordinal)));
        }

        /// <returns>the full qualified filename in the log-directory</returns>
        public (string, Encoding) GetCurrentLogFileNameAndEncoding()
        {
            try
            {
                (string FileName, Encoding Encoding) wildcardedFilenameAndEncoding = GetWildCardedLogFilenameAndEncoding();
                if (wildcardedFilenameAndEncoding.FileName != null)
                {
                    return wildcardedFilenameAndEncoding;
                }

                var loggingrule = LogManager.Configuration.LoggingRules
                                                            .FirstOrDefault(r => r.LoggerNamePattern.Equals(logger.Name));

                var fileTarget = loggingrule?.Targets.FirstOrDefault(t => t is FileTarget) as FileTarget;
                string fileName = fileTarget?.FileName.Render(LogEventInfo.CreateNullEvent());

                return (fileName, fileTarget?.Encoding);
            }
            catch
            {
                return (null, null);
            }
        }

        /// <summary>
        /// Retrieves information about a single existing file-target which uses a wildcardedlogger.
        /// </summary>
        /// <returns>tuple with filename and encoding</returns>
        public static (string, Encoding) GetWildCardedLogFilenameAndEncoding()
        {
            FileTarget fileTarget = GetWildCardedLogFileTarget();
            if (fileTarget == null)
                return (null, null);

            string renderedFilename = fileTarget.FileName.Render(LogEventInfo.CreateNullEvent());
            return (renderedFilename, fileTarget.Encoding);
        }

        /// <returns>the log-directory used (eg. C:\Log when filename is C:\Log\ExampleApp.log)</returns>
        public string GetCurrentLogDirectory()
        {
            string filename = GetCurrentLogFileNameAndEncoding().Item1;
            // An empty string, not null, stands for no known file.
            return string.IsNullOrEmpty(filename) ? string.Empty : Path.GetDirectoryName(filename);
        }

        /// <returns>the lowest current LogLevel (trace, debug, info, warning, error, fatal, none)</returns>
        public string GetCurrentLogLevel()
        {
            // check, if wildcarded targets are configured
            LogLevel fileTargetLogLevel = GetWildCardedLogFileLoglevel();
            if (fileTargetLogLevel != null)
                return fileTargetLogLevel.ToString();

            if (logger.IsTraceEnabled)
                return "TRACE";

            if (logger.IsDebugEnabled)
                return "DEBUG";

            if (logger.IsInfoEnabled)
                return "INFO";

            // Returns "WARNING" here, while the wildcard path returns NLog's own level name.
            if (logger.IsWarnEnabled)
                return "WARNING";

            if (logger.IsErrorEnabled)
                return "ERROR";

            return logger.IsFatalEnabled ? "FATAL" : "NONE";
        }
    }
}
