/*
 * A Quartz job that also carries an Autofac lifetime scope, which can be set from outside.
 */
using Autofac;
using Quartz;

namespace Alvedor.bnNETServiceBasics.Infrastructure.Contracts
{
    public interface IAlvedorJob : IJob
    {
        ILifetimeScope LifetimeScope { get; set; }
    }
}
