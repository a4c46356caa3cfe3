using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Commons.TrustArbitrator.Providers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Implementation of the Trust Arbitrator service factory.
    /// This service provides the mechanism for creating named Trust Arbitrator services.
    /// </summary>
    internal class TrustArbitratorServiceFactory : ITrustArbitratorServiceFactory
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IOptionsSnapshot<TrustArbitratorOptions> optionsSnapshot;
        private readonly TrustArbitratorServiceProviderManager trustArbitratorServiceProviderManager;
        private readonly IOptions<TrustArbitratorServicesOptions> servicesOptions;


        /// <summary>
        /// Initializes a new instance of <see cref="TrustArbitratorServiceFactory"/>.
        /// </summary>
        /// <param name="serviceProvider">The <see cref="IServiceProvider"/> for the factory.</param>
        /// <param name="optionsSnapshot">The <see cref="IOptionsSnapshot{TrustArbitratorServiceOptions}"/> for the factory.</param>
        /// <param name="trustArbitratorServiceProviderManager">The <see cref="TrustArbitratorServiceProviderManager"/> for the factory.</param>
        public TrustArbitratorServiceFactory(IServiceProvider serviceProvider,
                               IOptionsSnapshot<TrustArbitratorOptions> optionsSnapshot,
                               TrustArbitratorServiceProviderManager trustArbitratorServiceProviderManager,
                               IOptions<TrustArbitratorServicesOptions> servicesOptions)
        {
            this.serviceProvider = serviceProvider;
            this.optionsSnapshot = optionsSnapshot;
            this.trustArbitratorServiceProviderManager = trustArbitratorServiceProviderManager;
            this.servicesOptions = servicesOptions;
        }


        /// <summary>
        /// Gets an <see cref="ITrustArbitratorService"/> that matches the
        /// default name of the <see cref="TrustArbitratorServicesOptions.DefaultService"/>
        /// in the global services option.
        /// </summary>
        /// <returns>The <see cref="ITrustArbitratorService"/>.</returns>
        public ITrustArbitratorService GetTrustArbitratorService()
        {
            // Falls back to the unnamed options, the empty string, when no default service is set.
            var name = servicesOptions.Value.DefaultService ?? Microsoft.Extensions.Options.Options.DefaultName;

            return GetTrustArbitratorService(name);
        }


        /// <summary>
        /// Gets an <see cref="ITrustArbitratorService"/> that matches the name.
        /// </summary>
        /// <param name="name">The name to match.</param>
        /// <returns>The <see cref="ITrustArbitratorService"/>.</returns>
        public ITrustArbitratorService GetTrustArbitratorService(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            // A snapshot is used so options are rebound per scope; for an unknown name the
            // configurator throws instead of giving defaults.
            var options = optionsSnapshot.Get(name);
            var providerType = options?.Type;

            // An empty Type never reaches the manager's single-provider fallback; it always
            // selects the Brazil provider.
            var provider = string.IsNullOrEmpty(providerType)
                ? serviceProvider.GetRequiredService<BrazilTrustArbitratorServiceProvider>()
                : trustArbitratorServiceProviderManager.GetProviderDescriptor(providerType).CreateProvider(serviceProvider, name);

            return new TrustArbitratorService(name, provider);
        }


        /// <summary>
        /// Gets all configured Trust Arbitrator services.
        /// </summary>
        public List<ITrustArbitratorService> GetAllTrustArbitratorServices()
        {
            var services = new List<ITrustArbitratorService>();

            // The unnamed service is listed only when the root section itself sets Type.
            if (servicesOptions.Value.HasDefaultNamedService)
                services.Add(GetTrustArbitratorService(Microsoft.Extensions.Options.Options.DefaultName));

            // NamedServices is assumed set by the configurator; it is null if options were never
            // configured.
            services.AddRange(servicesOptions.Value.NamedServices.Select(s => GetTrustArbitratorService(s)));

            return services;
        }
    }
}
