using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Adds Trust Arbitrator services to an IServiceCollection.
    /// </summary>
    public static class TrustArbitratorServiceCollectionExtensions
    {
        /// <summary>
        /// Adds Trust Arbitrator services to an IServiceCollection.
        /// </summary>
        /// <param name="services">The IServiceCollection.</param>
        /// <param name="setupAction">An action to configure the options if done inline.</param>
        public static ITrustArbitratorServicesBuilder AddTrustArbitrator(
            this IServiceCollection services,
            Action<TrustArbitratorOptions>? setupAction = null)
        {
            // Guards the extension call, since a null receiver would otherwise fail later inside
            // Configure or TryAdd.
            if (services == null)
                throw new ArgumentNullException(nameof(services));

            if (setupAction != null)
                services.Configure(setupAction);

            // Reuses a manager instance already in the collection, so calling AddTrustArbitrator
            // twice keeps one set of provider registrations instead of losing earlier ones.
            var providerManager = getProviderManager(services);

            // Trust arbitrator factory and singletons
            services.TryAddSingleton(providerManager);
            // The Brazil provider is resolved directly by the factory whenever a service's Type is
            // empty, so it must stay registered even when no other provider is added.
            services.AddScoped<Melsano.Commons.TrustArbitrator.Providers.BrazilTrustArbitratorServiceProvider>();
            services.AddScoped<ITrustArbitratorServiceFactory, TrustArbitratorServiceFactory>();

            // Scoped - unnamed Trust Arbitrator service
            services.AddScoped<ITrustArbitratorService>(svcs => svcs.GetRequiredService<ITrustArbitratorServiceFactory>().GetTrustArbitratorService());

            // IOptions<TrustArbitratorServicesOptions> services
            services.AddSingleton(new TrustArbitratorServicesConfigurator());
            // The configurator is registered as an instance so extension methods can find and
            // mutate it through GetService before the container is built; this line exposes that
            // same instance to the options system.
            services.AddSingleton<IConfigureOptions<TrustArbitratorServicesOptions>>(svcs => svcs.GetRequiredService<TrustArbitratorServicesConfigurator>()); // Pass primary options to the options DI

            // Configuration for default Trust Arbitrator service
            services.AddSingleton(new TrustArbitratorConfigurator());
            // Same pattern for per-service TrustArbitratorOptions, where the Type value for each
            // name is read from configuration.
            services.AddSingleton<IConfigureOptions<TrustArbitratorOptions>>(svcs => svcs.GetRequiredService<TrustArbitratorConfigurator>());

            // The builder carries the same manager that was registered, so later
            // AddProviderFactory and Configure calls affect the singleton the factory resolves.
            return new TrustArbitratorServicesBuilder(services, providerManager);
        }


        #region Helpers
        private static TrustArbitratorServiceProviderManager getProviderManager(IServiceCollection services)
            => services.GetService<TrustArbitratorServiceProviderManager>() ?? new TrustArbitratorServiceProviderManager();
        #endregion Helpers
    }
}
