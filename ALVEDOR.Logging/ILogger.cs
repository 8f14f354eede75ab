using NLog;

namespace ALVEDOR.Logging
{
    public interface ILogger : Contracts.ILogger
    {
        /// <summary>
        /// Switches the wrapped logger to the one with the given name.
        /// </summary>
        void ChangeLogger(string loggerName);

        // additional methods for NLog

        /// <returns>the currently used logger's name</returns>
        string GetLoggerName();

        /// <returns>the currently used logger's factory</returns>
        LogFactory GetLogFactory();
    }
}
