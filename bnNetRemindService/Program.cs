/*
 * Builds the Autofac container, reads the Windows service settings from it and hands control to
 * Topshelf, which resolves ServiceControl from the same container and routes service start and
 * stop to it. The container also holds the settings, the job, the service class loaded from
 * bnNetRemind.dll and the shared service, updater and console dependencies.
 */
using Autofac;
using bnNetRemindService.Infrastructure;
using bnNetRemindService.Settings;
using Alvedor.bnNETServiceBasics.Extensions;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using ALVEDOR.Logging;
using Quartz;
using Topshelf;
using Topshelf.Autofac;
using Topshelf.NLog;

namespace bnNetRemindService
{
    class Program
    {
        const int RestartDelayInMinutes = 2;

        static void Main(string[] args)
        {
            var container = BuildContainer();
            var windowsServiceSettings = container.ResolveWindowsServiceSettings();

            HostFactory.Run(cfg =>
            {
                cfg.UseNLog(container.Resolve<ILogger>().GetLogFactory());
                cfg.UseAutofacContainer(container);

                cfg.Service<Infrastructure.ServiceControl>(srv =>
                {
                    srv.ConstructUsingAutofacContainer();
                    srv.WhenStarted((s, c) => s.Start(c));
                    srv.WhenStopped((s, c) => s.Stop(c));
                });

                cfg.RunAsLocalSystem();
                cfg.StartAutomaticallyDelayed();
                // After a failure, the service control manager restarts the service after
                // RestartDelayInMinutes, here 2 minutes.
                cfg.EnableServiceRecovery(opt => opt.RestartService(RestartDelayInMinutes));

                cfg.SetDescription(windowsServiceSettings.ServiceDescription);
                cfg.SetDisplayName(windowsServiceSettings.ServiceDisplayName);
                cfg.SetServiceName(windowsServiceSettings.ServiceName);

                cfg.EnableShutdown();
            });
        }

        private static IContainer BuildContainer()
        {
            var c = new ContainerBuilder();

            // ServiceControl and JobSettings are single instances, so the interval is read once;
            // RemindJob keeps Autofac's default of a new instance per resolve.
            c.RegisterType<Infrastructure.ServiceControl>().SingleInstance();
            c.RegisterType<JobSettings>().SingleInstance();
            c.RegisterType<RemindJob>();

            c.RegisterServiceClass("bnNetRemind.dll",
                "ALVEDOR.Common.bnNETCommon.Serverdienste.bnNETRemind",
                "clsRemind");

            c.RegisterBasicAlvedorServiceInternals(TextKonstanten.ProgramName);
            c.RegisterUpdaterDependencies();
            c.RegisterServiceConsoleDependencies();

            return c.Build();
        }
    }
}
