/*
 * Collects the Autofac registrations a host adds to its ContainerBuilder before building the
 * container. Each public method registers one group: the loaded service class with MainService,
 * the Windows service settings plus the shared basics, named BnWin configuration types, the
 * service console pieces and the updater pieces. RegisterBasics adds the logger, the default BnWin
 * configuration types and the job factory only if nothing earlier provides them. Autofac checks
 * those conditions at build time against registrations made before them, so an override must be
 * registered ahead of RegisterBasicAlvedorServiceInternals.
 */
using Autofac;
using Alvedor.bnNETServiceBasics.Adapter;
using Alvedor.bnNETServiceBasics.Helper;
using Alvedor.bnNETServiceBasics.HttpConnect;
using Alvedor.bnNETServiceBasics.Infrastructure;
using Alvedor.bnNETServiceBasics.IniReader;
using Alvedor.bnNETServiceBasics.Logging;
using Alvedor.bnNETServiceBasics.Service;
using Alvedor.bnNETServiceBasics.Settings;
using Alvedor.bnNETServiceBasics.Wrapper;
using Alvedor.bnNETServiceBasics.Wrapper.Basics;
using Alvedor.bnNETServiceBasics.Wrapper.ServiceConsole;
using ALVEDOR.Logging;
using Quartz.Spi;
using System.Net.Http;

namespace Alvedor.bnNETServiceBasics.Extensions
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// The three strings reach BnNetServerClassWrapper as named constructor parameters; Autofac
        /// matches them by parameter name, so renaming a parameter there stops the value from being
        /// supplied.
        /// </summary>
        public static void RegisterServiceClass(this ContainerBuilder builder, string dllName, string nameSpace, string className)
        {
            builder.RegisterType<MainService>().SingleInstance();
            builder.RegisterType<BnNetServerClassWrapper>()
                .WithParameter("dllName", dllName)
                .WithParameter("nameSpace", nameSpace)
                .WithParameter("className", className)
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers WindowsServiceSettings without constructor arguments, then the shared basics
        /// under the given logger name.
        /// </summary>
        public static void RegisterBasicAlvedorServiceInternals(this ContainerBuilder builder, string loggerName = "AlvedorService")
        {
            builder.RegisterType<WindowsServiceSettings>()
                .SingleInstance()
                .AsImplementedInterfaces();
            builder.RegisterBasics(loggerName);
        }

        /// <summary>
        /// Same as the other overload, but passes the service name, description and display name to
        /// WindowsServiceSettings by constructor parameter name.
        /// </summary>
        public static void RegisterBasicAlvedorServiceInternals(this ContainerBuilder builder, string serviceName, string serviceDescription, string serviceDisplayName, string loggerName = "AlvedorService")
        {
            builder.RegisterType<WindowsServiceSettings>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .WithParameter("serviceName", serviceName)
                .WithParameter("serviceDescription", serviceDescription)
                .WithParameter("serviceDisplayName", serviceDisplayName);

            builder.RegisterBasics(loggerName);
        }

        /// <summary>
        /// Registers BnWinMandantConfiguration with an explicit config name; if called before
        /// RegisterBasicAlvedorServiceInternals and the type exposes IBnWinMandantConfigName, the
        /// unnamed default from RegisterBnWinSettingsConfig is skipped.
        /// </summary>
        public static void RegisterBnWinMandantUserConfig(this ContainerBuilder builder, string configNameBnWinMandant)
        {
            builder.RegisterType<BnWinMandantConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .WithParameter("name", configNameBnWinMandant);
        }

        /// <summary>
        /// Same pattern for BnWinBenutzerConfiguration, whose default is checked against
        /// IBnWinBenutzerConfigName.
        /// </summary>
        public static void RegisterBnWinUserConfig(this ContainerBuilder builder, string configNameBnWinUser)
        {
            builder.RegisterType<BnWinBenutzerConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .WithParameter("name", configNameBnWinUser);
        }

        /// <summary>
        /// Same pattern for BnWinPathConfiguration, whose default is checked against
        /// IBnWinPathConfigName.
        /// </summary>
        public static void RegisterBnWinPathConfig(this ContainerBuilder builder, string configNameBnWinPath)
        {
            builder.RegisterType<BnWinPathConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .WithParameter("name", configNameBnWinPath);
        }

        /// <summary>
        /// Makes the adapter that switches the login to a configured mandant resolvable; without
        /// this call it is not registered.
        /// </summary>
        public static void PrepareServiceConsoleDatabaseAdapterSetForExplicitMandantUsage(this ContainerBuilder builder)
        {
            builder.RegisterType<ServiceConsoleDatabaseAdapterMandant>().SingleInstance();
        }

        public static void RegisterServiceConsoleDependencies(this ContainerBuilder builder)
        {
            builder.RegisterType<ServiceConsoleSettings>()
                .SingleInstance()
                .AsImplementedInterfaces();

            builder.RegisterType<ServiceConsoleDataServiceControl>()
                .SingleInstance();

            // Registered without a lifetime, so Autofac creates a new instance on every resolve.
            builder.RegisterType<ServiceInfoWriteJob>();
            builder.RegisterType<ServiceInfoWriteService>();
            builder.RegisterType<ServiceConsoleDatabaseAdapter>();

            builder.RegisterType<ServiceLogCreator>();
            builder.RegisterType<ServiceConsoleCoreWrapper>()
                .SingleInstance()
                .InstancePerLifetimeScope();

            builder.RegisterType<LogAnalyzer>();
        }

        public static void RegisterUpdaterDependencies(this ContainerBuilder builder)
        {
            builder.RegisterType<UpdaterSettings>()
                .SingleInstance()
                .AsImplementedInterfaces();
            builder.RegisterType<UpdateServiceControl>()
                .SingleInstance();
            builder.RegisterType<UpdateJob>();
            // HttpConnect is internal and exposed only through its interfaces, so consumers
            // resolve IHttpConnect rather than the class.
            builder.RegisterType<HttpConnect.HttpConnect>()
                .AsImplementedInterfaces();

            // Per-dependency lifetime: each HttpConnect gets its own HttpClient, so the timeout
            // and authorization header it sets stay on that client.
            builder.RegisterType<HttpClient>();
        }

        /// <summary>
        /// Default BnWin configuration registrations without a config name; each is skipped when an
        /// earlier registration already provides its name interface.
        /// </summary>
        private static void RegisterBnWinSettingsConfig(ContainerBuilder builder)
        {
            builder.RegisterType<BnWinMandantConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .IfNotRegistered(typeof(Settings.Contracts.IBnWinMandantConfigName));

            builder.RegisterType<BnWinBenutzerConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .IfNotRegistered(typeof(Settings.Contracts.IBnWinBenutzerConfigName));

            builder.RegisterType<BnWinPathConfiguration>()
                .SingleInstance()
                .AsImplementedInterfaces()
                .IfNotRegistered(typeof(Settings.Contracts.IBnWinPathConfigName));
        }

        private static void RegisterBasics(this ContainerBuilder builder, string loggerName)
        {
            // The NLog logger named loggerName is only the default ILogger; a host supplies its
            // own by registering ILogger first.
            builder.Register(_ => new NLogBasedLogger(loggerName))
                .As<ILogger>()
                .SingleInstance()
                .IfNotRegistered(typeof(ILogger));

            // Registered unconditionally, so a second call to this method adds another
            // registration and the later one wins on resolve.
            builder.Register(_ => new ServiceBasicsLogger()).As<Logging.Contracts.IServiceBasicsLogger>().SingleInstance();

            RegisterBnWinSettingsConfig(builder);

            builder.RegisterType<BasicServiceSettings>()
                .SingleInstance()
                .AsImplementedInterfaces();

            builder.RegisterType<BasicsWrapper>()
                .InstancePerLifetimeScope();

            builder.RegisterType<BasisWrapper>()
                .InstancePerLifetimeScope();

            // SqlConnectionService is reachable only through its interfaces, while
            // MandantSqlConnectionService below is registered as its concrete type.
            builder.RegisterType<SqlConnectionService>()
                .AsImplementedInterfaces();

            builder.RegisterType<MandantsDatabaseAdapter>();
            builder.RegisterType<MandantSqlConnectionService>();

            builder.RegisterType<NativeMethods>()
                .SingleInstance();

            builder.RegisterType<BnControlIniReader>()
                .SingleInstance();

            builder.RegisterType<BnwinLocalIniReader>()
                .SingleInstance();
            builder.RegisterType<WindowsServiceHelper>();

            // As with the logger, an IJobFactory registered before this call replaces
            // AlvedorJobFactory.
            builder.RegisterType<AlvedorJobFactory>()
                .AsImplementedInterfaces()
                .IfNotRegistered(typeof(IJobFactory)); // kann ueberschrieben werden;
        }
    }
}
