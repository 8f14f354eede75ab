using System.Text;

namespace ALVEDOR.Logging
{
    /// <summary>
    /// Read-only view of where this logger writes and at which level.
    /// </summary>
    public interface ILoggerInformation
    {
        /// <summary>
        /// requests the entire filename with path used in the NLog-target
        /// </summary>
        (string, Encoding) GetCurrentLogFileNameAndEncoding();

        /// <returns>the currently used logdirectory</returns>
        string GetCurrentLogDirectory();

        /// <returns>the lowest current LogLevel (trace, debug, info, warning, error, fatal, none)</returns>
        string GetCurrentLogLevel();
    }
}
