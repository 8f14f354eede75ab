// Stand-in for Topshelf.Autofac (not served by this registry): the service is resolved from the
// container handed to UseAutofacContainer.
using Autofac;

namespace Topshelf.Autofac
{
    public static class AutofacHostBuilderConfigurator
    {
        public static ILifetimeScope LifetimeScope { get; set; }
    }
}

namespace Topshelf
{
    public static class AutofacConfiguratorExtensions
    {
        public static HostConfigurator UseAutofacContainer(this HostConfigurator configurator, ILifetimeScope lifetimeScope)
        {
            Autofac.AutofacHostBuilderConfigurator.LifetimeScope = lifetimeScope;
            return configurator;
        }

        public static ServiceConfigurator<T> ConstructUsingAutofacContainer<T>(this ServiceConfigurator<T> configurator) where T : class
        {
            configurator.Factory = () => Autofac.AutofacHostBuilderConfigurator.LifetimeScope.Resolve<T>();
            return configurator;
        }
    }
}
