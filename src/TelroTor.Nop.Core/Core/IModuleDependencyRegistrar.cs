/*
 * Declares a contract for adding registrations to an Autofac ContainerBuilder, given a type finder
 * and configuration.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;

namespace TelroTor.Nop.Core
{
    public interface IModuleDependencyRegistrar
    {
        void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config);
    }
}
