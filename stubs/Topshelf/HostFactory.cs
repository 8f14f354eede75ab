// Stand-in for Topshelf (not served by this registry): only the members this project's services
// call. It does Topshelf's console run: the service is constructed, started, runs until Ctrl+C,
// then is stopped. Installing into Windows' service control manager is the host's work and is
// not rebuilt here.
using System;
using System.Threading;

namespace Topshelf
{
    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    /// <summary>
    /// Handed to the service's start and stop; the console run needs nothing of it.
    /// </summary>
    public interface HostControl
    {
    }

    public enum TopshelfExitCode
    {
        Ok = 0,
        ServiceControlRequestFailed = 1064,
    }

    public static class HostFactory
    {
        /// <summary>
        /// Topshelf reads the process's command line for verbs such as install, uninstall or start.
        /// This stub takes no arguments and always runs the service in the console.
        /// </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            return configurator.ServiceRunner(configurator);
        }
    }

    /// <summary>
    /// Keeps the host settings; recovery, account and delayed start matter only to an installed
    /// service.
    /// </summary>
    public class HostConfigurator
    {
        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool RunsAsLocalSystem { get; private set; }
        public bool StartsAutomaticallyDelayed { get; private set; }
        public bool ShutdownEnabled { get; private set; }
        public ServiceRecoveryConfigurator Recovery { get; } = new ServiceRecoveryConfigurator();

        internal Action<string> Log { get; set; } = Console.WriteLine;
        internal Action<Exception, string> LogError { get; set; } = (e, m) => Console.Error.WriteLine(m + " " + e);
        internal Func<HostConfigurator, TopshelfExitCode> ServiceRunner { get; private set; }

        public void SetServiceName(string name) => ServiceName = name;
        public void SetDisplayName(string name) => DisplayName = name;
        public void SetDescription(string description) => Description = description;
        public void RunAsLocalSystem() => RunsAsLocalSystem = true;
        public void StartAutomaticallyDelayed() => StartsAutomaticallyDelayed = true;
        public void EnableShutdown() => ShutdownEnabled = true;
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(Recovery);

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            ServiceRunner = host => RunAsConsole(host, service);
        }

        private static TopshelfExitCode RunAsConsole<T>(HostConfigurator host, ServiceConfigurator<T> service) where T : class
        {
            // This HostControl has no members. Topshelf's own HostControl offers
            // RequestAdditionalTime and Stop, among others.
            var hostControl = new ConsoleRunHost();
            using (var stopRequested = new ManualResetEvent(false))
            {
                ConsoleCancelEventHandler onCancel = (sender, e) =>
                {
                    e.Cancel = true;
                    stopRequested.Set();
                };
                Console.CancelKeyPress += onCancel;
                try
                {
                    host.Log($"Starting {host.ServiceName}");
                    var instance = service.Factory();
                    if (!service.Start(instance, hostControl))
                    {
                        host.Log($"The {host.ServiceName} service did not start.");
                        return TopshelfExitCode.ServiceControlRequestFailed;
                    }

                    host.Log($"The {host.ServiceName} service is now running, press Control+C to exit.");
                    stopRequested.WaitOne();

                    host.Log($"Control+C detected, stopping the {host.ServiceName} service.");
                    service.Stop(instance, hostControl);
                    host.Log($"The {host.ServiceName} service has stopped.");
                    return TopshelfExitCode.Ok;
                }
                catch (Exception e)
                {
                    host.LogError(e, $"The {host.ServiceName} service failed: {e.GetBaseException().Message}");
                    return TopshelfExitCode.ServiceControlRequestFailed;
                }
                finally
                {
                    Console.CancelKeyPress -= onCancel;
                }
            }
        }

        private class ConsoleRunHost : HostControl
        {
        }
    }

    public class ServiceRecoveryConfigurator
    {
        public int RestartDelayInMinutes { get; private set; }

        /// <summary>
        /// Topshelf adds one restart action per call, for the first, second and later failures.
        /// This stub keeps only the last delay given.
        /// </summary>
        public void RestartService(int delayInMinutes) => RestartDelayInMinutes = delayInMinutes;
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<T> Factory { get; set; }
        internal Func<T, HostControl, bool> Start { get; private set; }
        internal Func<T, HostControl, bool> Stop { get; private set; }

        public void WhenStarted(Func<T, HostControl, bool> start) => Start = start;
        public void WhenStopped(Func<T, HostControl, bool> stop) => Stop = stop;
    }
}
