using Melsano.PgccService.OpenConsent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace Melsano.PgccService
{
    /// <summary>OpenConsent extensions for PGCC builder</summary>
    public static class PgccServiceBuilderOpenConsentExtensions
    {
        /// <summary>Configures OpenConsent on PGCC builder</summary>
        /// <param name="builder">PGCC builder</param>
        /// <param name="setupAction">'OpenConsentOptions' setup action</param>
        /// <returns>PGCC builder</returns>
        public static IPgccServiceBuilder AddOpenConsent(this IPgccServiceBuilder builder, Action<OpenConsentOptions> setupAction = null)
        {
            // Configure options
            if (setupAction != null)
            {
                // This configures the default-named OpenConsentOptions, only when an action is
                // given.
                builder.Services.Configure(setupAction);
            }

            // Add HTTP client on services
            builder.Services.AddHttpClient();

            // Add access token cache on services
            builder.Services.TryAddSingleton<OpenConsentTokenCache>();

            // Add OpenConsent provider on services
            builder.AddProviderFactory<OpenConsentOptions, OpenConsentProviderFactory>(OpenConsentProvider.ProviderType);

            // TryAddSingleton skips an existing registration, so repeated calls keep a single
            // OpenConsentTokenCache. Providers created by the factory share it.
            return builder;
        }
    }
}
