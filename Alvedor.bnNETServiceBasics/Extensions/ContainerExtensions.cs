/*
 * Shorthand resolves for the settings and the basics logger, plus a diagnostic dump of every
 * Autofac registration to the trace log.
 */
using System.Linq;
using Autofac;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Extensions
{
    public static class ContainerExtensions
    {
        public static IWindowsServiceSettings ResolveWindowsServiceSettings(this IContainer container)
        {
            return container.Resolve<IWindowsServiceSettings>();
        }

        public static IBasicServiceSettings ResolveServiceBasicSettings(this IContainer container)
        {
            return container.Resolve<IBasicServiceSettings>();
        }

        public static IServiceBasicsLogger ResolveLogger(this IContainer container)
        {
            return container.Resolve<IServiceBasicsLogger>();
        }

        public static void WriteRegistrationsToLog(this IContainer container)
        {
            var logger = container.ResolveLogger();

            try
            {
                // Sorting by the activator's text groups registrations of the same implementation
                // and gives a repeatable order.
                var sorted = container.ComponentRegistry.Registrations.OrderBy(r => r.Activator.ToString());

                var output = "Autofac Registrations" + System.Environment.NewLine;

                foreach (var entry in sorted)
                {
                    // One line per registration: activator, comma-separated services and lifetime.
                    output = output + $"'{entry.Activator}', Services= '{string.Join(", ", entry.Services)}', "
                                    + $"Lifetime= '{entry.Lifetime}' {System.Environment.NewLine}";
                }

                logger.LogTrace(output);
            }
            catch (System.Exception e)
            {
                // Failures after the logger is resolved are logged and swallowed; a failing
                // ResolveLogger call still throws.
                logger.LogError(e, "Could not write registrations to file");
            }
        }
    }
}
