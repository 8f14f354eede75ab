/*
 * Builds the Autofac container and hands control to Topshelf, which hosts ServiceControl as a
 * Windows service. The container must be built first, because the service name, display name,
 * description and the NLog log factory are all resolved from it before the host is configured.
 * Topshelf then creates ServiceControl through Autofac and forwards start and stop to it. The
 * service runs as LocalSystem, starts automatically with a delay, and is restarted by service
 * recovery after a failure.
 */
using Autofac;
using bnNETLieferscheinVerarbeitungService.ServiceInfrastructure;
using bnNETLieferscheinVerarbeitungService.Wrapper;
using bnNETLieferscheinVerarbeitungService.Wrapper.Contracts;
using Alvedor.bnNETServiceBasics;
using Alvedor.bnNETServiceBasics.Extensions;
using NLog;
using Quartz;
using Quartz.Impl;
using System.Configuration;
using Topshelf;
using ILogger = ALVEDOR.Logging.ILogger;

namespace bnNETLieferscheinVerarbeitungService
{
    internal class Program
    {
        /// <summary>
        /// Delay in minutes that service recovery waits before restarting the service, so 2 means a
        /// restart two minutes after a failure.
        /// </summary>
        private const int RestartDelayInMinutes = 2;

        private static void Main(string[] args)
        {
            var container = BuildContainer();
            var windowsServiceSettings = container.ResolveWindowsServiceSettings();

            //See https://github.com/Topshelf/Topshelf/wiki/Configuration-Reference
            HostFactory.Run(cfg =>
            {
                //jetzt wird alles von nLog gelogged, inklusive Topshelf
                cfg.UseNLog(container.Resolve<ILogger>().GetLogFactory());

                //Dependencies für den ServicControl registrieren
                cfg.UseAutofacContainer(container);

                // The bool returned by Start and Stop tells Topshelf whether the transition
                // succeeded.
                cfg.Service<ServiceInfrastructure.ServiceControl>(srv =>
                {
                    srv.ConstructUsingAutofacContainer();
                    srv.WhenStarted((s, c) => s.Start(c));
                    srv.WhenStopped((s, c) => s.Stop(c));
                });

                cfg.RunAsLocalSystem();

                //verzögerter Start, wichtig für abhängige Dienste
                cfg.StartAutomaticallyDelayed();
                //Neustart nach 2 Minuten
                cfg.EnableServiceRecovery(opt => opt.RestartService(RestartDelayInMinutes));
                
                // All three values come from the settings resolved above, so installing and
                // controlling the service depends on that configuration.
                cfg.SetDescription(windowsServiceSettings.ServiceDescription);
                cfg.SetDisplayName(windowsServiceSettings.ServiceDisplayName);
                cfg.SetServiceName(windowsServiceSettings.ServiceName);
                // Lets the service receive the system shutdown notification, which Topshelf routes
                // to Stop.
                cfg.EnableShutdown();
            });
        }

        private static IContainer BuildContainer()
        {
            var c = new ContainerBuilder();

            // A single shared instance, so Stop reaches the same object whose Start created the
            // scheduler.
            c.RegisterType<ServiceInfrastructure.ServiceControl>().SingleInstance();
            c.RegisterType<LieferscheinVerarbeitungJob>();
            // A singleton, so the Init call made in the wrapper's constructor runs once for the
            // container, not once per job run.
            c.RegisterType<ZugferdWrapper>().As<IZugferdWrapper>().SingleInstance();
            c.RegisterType<StdSchedulerFactory>().As<ISchedulerFactory>();

            // The service name is read from the "ServiceName" app setting.
            c.RegisterBasicAlvedorServiceInternals(ConfigurationManager.AppSettings["ServiceName"]);
            c.RegisterServiceConsoleDependencies();
            c.RegisterUpdaterDependencies();

            return c.Build();
        }
    }
}
