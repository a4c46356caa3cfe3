/*
 * Keeps a registry of provider types, keyed by type name ignoring case, and relays configuration
 * sections to them regardless of call order. A root or named service section given before a
 * provider is added is stored and replayed when AddProviderFactory runs; one given afterwards is
 * pushed to every provider already added. At run time GetProviderDescriptor picks the descriptor
 * whose CreateProvider builds a provider for a service name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Manger for Trust Arbitrator service provider factories.
    /// </summary>
    public class TrustArbitratorServiceProviderManager
    {
        private readonly Dictionary<string, TrustArbitratorServiceProviderDescriptor> providers
            = new Dictionary<string, TrustArbitratorServiceProviderDescriptor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Stored so that providers added later still receive every named service section.
        /// </summary>
        private readonly Dictionary<string, IConfigurationSection> serviceConfigSections
            = new Dictionary<string, IConfigurationSection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set once by Configure and replayed to providers added afterwards.
        /// </summary>
        private IConfigurationSection? configSection = null;


        public void AddProviderFactory<TProviderOptions, TProviderFactory>(IServiceCollection services, string providerTypeName)
            where TProviderOptions : class, new()
            where TProviderFactory : class, ITrustArbitratorServiceProviderFactory<TProviderOptions>
        {
            // Both configuration delegates fetch the configurator instance that is registered
            // below; they are only invoked after that registration has been added.
            var descriptor = new TrustArbitratorServiceProviderDescriptor
            {
                Configure = (svcs, configSection) => svcs.GetService<TrustArbitratorServiceProviderConfigurator<TProviderOptions>>().RootConfigSection = configSection,
                ConfigureService = (svcs, serviceName, serviceConfigSection) => svcs.GetService<TrustArbitratorServiceProviderConfigurator<TProviderOptions>>().AddServiceConfig(serviceName, serviceConfigSection),
                CreateProvider = (scopedServiceProvider, name) =>
                {
                    // Options are taken from a snapshot by service name, so each named service
                    // gets its own bound TProviderOptions, resolved in the caller's scope.
                    var options = scopedServiceProvider.GetRequiredService<IOptionsSnapshot<TProviderOptions>>().Get(name);

                    return scopedServiceProvider.GetRequiredService<TProviderFactory>().CreateProvider(name, options);
                }
            };
            // The indexer replaces an earlier descriptor with the same type name, in any letter
            // case, instead of throwing.
            providers[providerTypeName] = descriptor;

            services.AddScoped<TProviderFactory>();

            services.AddSingleton(new TrustArbitratorServiceProviderConfigurator<TProviderOptions>());
            // Exposing the same instance as IConfigureOptions lets the options system call it with
            // the sections assigned to it during setup.
            services.AddSingleton<IConfigureOptions<TProviderOptions>>(svcs => svcs.GetRequiredService<TrustArbitratorServiceProviderConfigurator<TProviderOptions>>());  // Silly way to pass root config section and services config data to the options DI extensions

            // Replays a root section that was set before this provider was added.
            if (configSection != null)
                descriptor.Configure(services, configSection);

            // Replays every named service section configured before this provider was added.
            foreach (var s in this.serviceConfigSections)
                descriptor.ConfigureService(services, s.Key, s.Value);
        }


        public void Configure(IServiceCollection services, IConfigurationSection configSection)
        {
            // Only one root section is accepted; a second call throws and names the key of the
            // first.
            if (this.configSection != null)
                throw new InvalidOperationException($"The Trust Arbitrator services configuration has already been set to section {this.configSection.Key}");

            this.configSection = configSection;

            // Providers added earlier receive the new root section immediately.
            foreach (var descriptor in this.providers.Values)
                descriptor.Configure(services, this.configSection);
        }


        public void ConfigureService(IServiceCollection services, string serviceName, IConfigurationSection serviceConfigSection)
        {
            // Add throws on a name already present, compared ignoring case, so each named service
            // can be configured only once.
            this.serviceConfigSections.Add(serviceName, serviceConfigSection);

            foreach (var descriptor in this.providers.Values)
                descriptor.ConfigureService(services, serviceName, serviceConfigSection);
        }


        /// <summary>
        /// An unknown type name throws and lists the registered names. An empty name works only
        /// when exactly one provider exists: with only AppSetting added, "" resolves to AppSetting.
        /// </summary>
        internal TrustArbitratorServiceProviderDescriptor GetProviderDescriptor(string providerTypeName)
        {
            // With no providers registered every lookup fails, including one for an empty name.
            if (!providers.Any())
                throw new InvalidOperationException("Unable to resolve trust arbitrator provider (no providers registered)");

            TrustArbitratorServiceProviderDescriptor? descriptor;

            if (string.IsNullOrEmpty(providerTypeName))
            {
                if (providers.Count() > 1)
                    throw new InvalidOperationException($"Unable to resolve trust arbitrator provider because the provider type is not configured and there are multiple providers registered (registered providers: {string.Join(", ", providers.Select(p => p.Key))})");

                descriptor = providers.First().Value;
            }
            else
            {
                // Lookup ignores case, so "appsetting" finds the provider registered as
                // "AppSetting".
                if (!providers.TryGetValue(providerTypeName, out descriptor))
                    throw new InvalidOperationException($"Unable to resolve trust arbitrator provider of type '{providerTypeName}' (registered providers: {string.Join(", ", providers.Select(p => p.Key))})");
            }

            return descriptor;
        }
    } //-- class TrustArbitratorServiceProviderManager
}
