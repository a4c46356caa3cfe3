/*
 * Holds the delegates one provider type needs: two pass configuration sections to that type's
 * options configurator, and one creates a provider for a service name.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;


namespace Melsano.Commons.TrustArbitrator
{
    internal class TrustArbitratorServiceProviderDescriptor
    {
        public Func<IServiceProvider, string, ITrustArbitratorServiceProvider> CreateProvider { get; set; }


        public Action<IServiceCollection, IConfigurationSection> Configure { get; set; }


        public Action<IServiceCollection, string, IConfigurationSection> ConfigureService { get; set; }
    }
}
