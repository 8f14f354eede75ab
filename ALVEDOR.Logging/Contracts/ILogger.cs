using System;

namespace ALVEDOR.Logging.Contracts
{
    /// <summary>
    /// The logging calls every logger of this library offers; parameters fill the message template.
    /// </summary>
    public interface ILogger
    {
        void LogTrace(string message, params object[] parameters);
        void LogDebug(string message, params object[] parameters);
        void LogInfo(string message, params object[] parameters);
        void LogWarning(string message, params object[] parameters);
        void LogWarning(Exception ex, string message, params object[] parameters);
        void LogError(string message, params object[] parameters);
        void LogError(Exception ex, string message, params object[] parameters);
    }
}
