using System;
using Melsano.Commons.TrustArbitrator.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Extension methods for <see cref="ITrustArbitratorServicesBuilder"/>.
    /// </summary>
    public static class TrustArbitratorServicesBuilderExtensions
    {
        /// <summary>
        /// Adds a Trust Arbitrator provider factory.
        /// </summary>
        /// <param name="builder">The Trust Arbitrator services builder.</param>
        /// <param name="providerType">Name of the Trust Arbitrator provider.</param>
        /// <typeparam name="TProviderOptions">The options type for configuring the provider.</typeparam>
        /// <typeparam name="TProviderFactory">The type of the provider factory.</typeparam>
        /// <returns>The <see cref="ITrustArbitratorServicesBuilder"/>.</returns>
        public static ITrustArbitratorServicesBuilder AddProviderFactory<TProviderOptions, TProviderFactory>(this ITrustArbitratorServicesBuilder builder, string providerType)
            where TProviderOptions : class, new()
            where TProviderFactory : class, ITrustArbitratorServiceProviderFactory<TProviderOptions>
        {
            // The manager records the descriptor and also applies any root or service sections
            // already configured, so providers may be added before or after Configure.
            builder.ProviderManager.AddProviderFactory<TProviderOptions, TProviderFactory>(builder.Services, providerType);

            return builder;
        }


        /// <summary>
        /// Adds the global configuration for the Trust Arbitrator services.
        /// </summary>
        /// <param name="builder">Trust Arbitrator services builder.</param>
        /// <param name="configurationSection">Configuration section.</param>
        /// <returns>Trust Arbitrator services builder.</returns>
        public static ITrustArbitratorServicesBuilder Configure(
            this ITrustArbitratorServicesBuilder builder,
            IConfigurationSection configurationSection)
        {
            // These lookups need AddTrustArbitrator to have run first; otherwise the configurator
            // is absent and this throws a null reference.
            builder.Services.GetService<TrustArbitratorServicesConfigurator>().RootConfigSection = configurationSection;
            builder.Services.GetService<TrustArbitratorConfigurator>().RootConfigSection = configurationSection;

            // The manager throws if a root section was already set, so Configure can be called
            // only once per builder.
            builder.ProviderManager.Configure(builder.Services, configurationSection);

            return builder;
        }


        /// <summary>
        /// Configures a named Trust Arbitrator service.
        /// </summary>
        /// <param name="builder">Trust Arbitrator servides builder.</param>
        /// <param name="serviceName">Name of the Trust Arbitrator service.</param>
        /// <param name="serviceConfigSection">The named service configuration.</param>
        public static ITrustArbitratorServicesBuilder ConfigureService(
            this ITrustArbitratorServicesBuilder builder,
            string serviceName,
            IConfigurationSection serviceConfigSection)
        {
            // Service names are added to the case-insensitive list of named services; the
            // configurator dictionary throws on a duplicate name.
            builder.Services.GetService<TrustArbitratorServicesConfigurator>().AddService(serviceName);
            builder.Services.GetService<TrustArbitratorConfigurator>().AddServiceConfig(serviceName, serviceConfigSection);

            // The manager's Add also throws on a duplicate service name, case-insensitively.
            builder.ProviderManager.ConfigureService(builder.Services, serviceName, serviceConfigSection);

            return builder;
        }


        /// <summary>
        /// Adds a provider of Trust Arbitrator from application configuration.
        /// This is the default and probably the way most applications should work.
        /// </summary>
        /// <param name="builder">Trust Arbitrator services builder.</param>
        /// <param name="setupAction">An action to configure the Trust Arbitrator options if done inline.</param>
        /// <returns>Trust Arbitrator services builder.</returns>
        public static ITrustArbitratorServicesBuilder AddAppSetting(
            this ITrustArbitratorServicesBuilder builder,
            Action<AppSettingTrustArbitratorOptions>? setupAction = null)
        {
            if (setupAction != null)
                builder.Services.Configure(setupAction);

            // The name must match the Type value in configuration, compared without regard to
            // case.
            builder.AddProviderFactory<AppSettingTrustArbitratorOptions, AppSettingTrustArbitratorServiceProviderFactory>("AppSetting");

            return builder;
        }
    }
}
