/*
 * Counts the lines of an NLog log file by level, either for this logger's own file or for one file
 * shared by all loggers, and returns the number of recognised lines plus the warning, error and
 * fatal counts. The constructors record once whether the configuration has exactly one file target
 * on "*" rules, and CountOccurencesAsync uses that to pick one of two ways of matching lines. The
 * per-logger way renders this logger's layout for a dummy event of each level to find the column
 * of the level name, stores those columns in the index fields, then reads the file. The
 * shared-file way searches each line for the level name followed by '|'. Any failure gives -1 for
 * all four counts.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Text;
using System.Collections.Generic;

namespace ALVEDOR.Logging
{
    /// <summary>
    /// <para>This class allows you to analyze NLog-logfiles by logger-name.</para>
    /// 
    /// <para>Every time you call a method all important information will be retireved
    /// from nlog.config to keep the Analyzer up to date in case your configuration
    /// changes.</para>
    /// </summary>
    public class LogAnalyzer : LoggerInformation
    {
        /// <summary>
        /// Column where each level's name appears in a rendered line, found by
        /// GetIndexOfLogLevelInMessage, or -1 when the layout does not show it, in which case that
        /// level never matches. They are rewritten at the start of every per-logger count, before
        /// the CheckFor* methods read them.
        /// </summary>
        private int _indexOfTraceLevelInMessage;
        private int _indexOfDebugLevelInMessage;
        private int _indexOfInfoLevelInMessage;
        private int _indexOfWarningLevelInMessage;
        private int _indexOfErrorLevelInMessage;
        private int _indexOfFatalLevelInMessage;

        /// <summary>
        /// Set only in the constructors, so a later configuration change does not switch this
        /// instance between the two counting paths.
        /// </summary>
        private bool _logConfigurationFileUsesWildcardedLoggername;

        public LogAnalyzer(ILogger logger) : base(logger)
        {
            GetLogConfiguration();
        }

        public LogAnalyzer(string loggerName) : base(loggerName)
        {
            GetLogConfiguration();
        }

        private void GetLogConfiguration()
        {
            // True only when exactly one file target sits on the "*" rules; none or several give
            // false and select the per-logger path.
            _logConfigurationFileUsesWildcardedLoggername = GetWildCardedLogFileTarget() != null;
        }

        /// <summary>
        /// gets a tuple with the amount of all counted log lines followed by the amounts of warnings, errors and fatals
        /// </summary>
        public async Task<(int, int, int, int)> CountOccurencesAsync()
        {
            // Any exception, such as a null or missing file name that makes FileStream throw, or a
            // null layout, ends in the (-1, -1, -1, -1) result instead of propagating.
            try
            {
                if (_logConfigurationFileUsesWildcardedLoggername)
                {
                    (string wFile, Encoding wEncoding) = GetWildCardedLogFilenameAndEncoding();
                    return await CountOccurencesInAllLoggingInstancesAsync(wFile, wEncoding);
                }

                (string file, Encoding encoding) = GetCurrentLogFileNameAndEncoding();
                return await CountOccurencesInCurrentLoggerAsync(file, encoding);
            }
            catch
            {
                return (-1, -1, -1, -1);
            }
        }

        /// <summary>
        /// Only lines whose text at the computed column starts with a level name are counted, so
        /// lines matching no level, such as continuation lines of a multi-line message, are left
        /// out of the total. Trace, debug and info lines add only to the total.
        /// </summary>
        private async Task<(int, int, int, int)> CountOccurencesInCurrentLoggerAsync(string logFilename, Encoding encoding)
        {
            int traces = 0;
            int debugs = 0;
            int infos = 0;
            int warnings = 0;
            int errors = 0;
            int fatals = 0;
            int totalLines = 0;

            // must be fetched here to get the index of the loglevel in the message
            Layout currentLogLayout = GetCurrentLogLayout();
            // Each level gets its own index because the level names differ in length. For example,
            // a layout that renders a 10-character prefix and '|' before the level gives index 11
            // for every level.
            _indexOfTraceLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Trace);
            _indexOfDebugLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Debug);
            _indexOfInfoLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Info);
            _indexOfWarningLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Warn);
            _indexOfErrorLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Error);
            _indexOfFatalLevelInMessage = GetIndexOfLogLevelInMessage(currentLogLayout, LogLevel.Fatal);

            // FileShare.ReadWrite lets the file be opened while NLog still holds it open for
            // writing.
            using (FileStream fs = new FileStream(logFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, encoding))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = await sr.ReadLineAsync();

                        // The checks run in level order and the first match counts the line, so
                        // each line is counted at most once.
                        if (CheckForTrace(line))
                        {
                            ++traces;
                            ++totalLines;
                            continue;
                        }

                        if (CheckForDebug(line))
                        {
                            ++debugs;
                            ++totalLines;
                            continue;
                        }

                        if (CheckForInfo(line))
                        {
                            ++infos;
                            ++totalLines;
                            continue;
                        }

                        if (CheckForWarning(line))
                        {
                            ++warnings;
                            ++totalLines;
                            continue;
                        }

                        if (CheckForError(line))
                        {
                            ++errors;
                            ++totalLines;
                            continue;
                        }

                        if (CheckForFatal(line))
                        {
                            ++fatals;
                            ++totalLines;
                            continue;
                        }
                    } // !sr.EndOfStream
                }
            }

            return (totalLines, warnings, errors, fatals);
        }

        private bool CheckForTrace(string line)
        {
            return MessageStartsWith(line, _indexOfTraceLevelInMessage, LogLevel.Trace);
        }

        private bool CheckForDebug(string line)
        {
            return MessageStartsWith(line, _indexOfDebugLevelInMessage, LogLevel.Debug);
        }

        private bool CheckForInfo(string line)
        {
            return MessageStartsWith(line, _indexOfInfoLevelInMessage, LogLevel.Info);
        }

        private bool CheckForWarning(string line)
        {
            return MessageStartsWith(line, _indexOfWarningLevelInMessage, LogLevel.Warn);
        }

        private bool CheckForError(string line)
        {
            return MessageStartsWith(line, _indexOfErrorLevelInMessage, LogLevel.Error);
        }

        private bool CheckForFatal(string line)
        {
            return MessageStartsWith(line, _indexOfFatalLevelInMessage, LogLevel.Fatal);
        }

        /// <summary>
        /// Renders an empty message for a made-up event of the given level under this logger's
        /// name, so fields that depend on the message or the time can sit elsewhere in real lines.
        /// The result is the first case-insensitive position of the level name, or -1.
        /// </summary>
        private int GetIndexOfLogLevelInMessage(Layout layout, LogLevel loglevel)
        {
            string rendered = layout.Render(LogEventInfo.Create(loglevel, logger.Name, "")).ToUpper();
            return rendered.IndexOf(loglevel.Name, System.StringComparison.CurrentCultureIgnoreCase);
        }

        private bool MessageStartsWith(string message, int indexOfLevel, LogLevel logLevel)
        {
            // dont throw an exception if the line is empty
            try
            {
                // A negative index, or one past the line's length, makes Substring throw, and the
                // catch turns that into no match.
                return message.Substring(indexOfLevel).StartsWith(logLevel.Name, System.StringComparison.CurrentCultureIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the file shared by all loggers: it ignores the layout and leaves the index
        /// fields alone. A line matches a level when the level name followed by '|' appears
        /// anywhere in it, ignoring case. For example, "12:00|WARN|App|disk low" contains "WARN|"
        /// and counts as a warning. Trace is tried first, so a line that also contains "TRACE|"
        /// somewhere counts as trace.
        /// </summary>
        private async Task<(int, int, int, int)> CountOccurencesInAllLoggingInstancesAsync(string logFilename, Encoding encoding)
        {
            int traces = 0;
            int debugs = 0;
            int infos = 0;
            int warnings = 0;
            int errors = 0;
            int fatals = 0;
            int totalLines = 0;
            char[] separators = new char[] { '|' };

            using (FileStream fs = new FileStream(logFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, encoding))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = await sr.ReadLineAsync();

                        if (MessageContains(line, separators, LogLevel.Trace))
                        {
                            ++traces;
                            ++totalLines;
                            continue;
                        }

                        if (MessageContains(line, separators, LogLevel.Debug))
                        {
                            ++debugs;
                            ++totalLines;
                            continue;
                        }

                        if (MessageContains(line, separators, LogLevel.Info))
                        {
                            ++infos;
                            ++totalLines;
                            continue;
                        }

                        if (MessageContains(line, separators, LogLevel.Warn))
                        {
                            ++warnings;
                            ++totalLines;
                            continue;
                        }

                        if (MessageContains(line, separators, LogLevel.Error))
                        {
                            ++errors;
                            ++totalLines;
                            continue;
                        }

                        if (MessageContains(line, separators, LogLevel.Fatal))
                        {
                            ++fatals;
                            ++totalLines;
                            continue;
                        }
                    } // !sr.EndOfStream
                }
            }

            return (totalLines, warnings, errors, fatals);
        }

        /// <summary>
        /// Upper-cases both the line and the level name with the current culture before the
        /// substring test; a null line throws inside the try and gives false.
        /// </summary>
        private bool MessageContains(string message, IEnumerable<char> separator, LogLevel logLevel)
        {
            try
            {
                foreach (char sep in separator)
                {
                    if (message.ToUpper().Contains($"{logLevel.Name.ToUpper()}{sep}"))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
