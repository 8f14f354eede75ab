// Stand-in for Topshelf.NLog (not served by this registry): the host's own messages go to a
// logger of the given LogFactory.
using NLog;

namespace Topshelf.NLog
{
    public static class NLogHostLogger
    {
        public const string LoggerName = "Topshelf";
    }
}

namespace Topshelf
{
    public static class NLogConfiguratorExtensions
    {
        public static HostConfigurator UseNLog(this HostConfigurator configurator, LogFactory logFactory)
        {
            var logger = logFactory.GetLogger(Topshelf.NLog.NLogHostLogger.LoggerName);
            configurator.Log = message => logger.Info(message);
            configurator.LogError = (exception, message) => logger.Error(exception, message);
            return configurator;
        }
    }
}
