/*
 * Registers the trust services: the optional options setup, named HTTP clients that use the shared
 * PKI proxy, the manager singleton and data protection. It then returns a builder for further
 * configuration.
 */
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using System;
using System.Net.Http;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BrazilTrustServicesServiceCollectionExtensions
    {
        public static IBrazilTrustServicesBuilder AddBrazilTrustServices(
            this IServiceCollection services,
            Action<TrustServicesOptions> setupAction = null)
        {
            if (setupAction != null)
            {
                services.Configure(setupAction);
            }

            // Registers one named client for each index from 0 up to MaxExpectedServices minus
            // one.
            for (int i = 0; i < Constants.MaxExpectedServices; i++)
            {
                services.AddHttpClient(InternalUtil.GetHttpClientName(i))
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                {
                    Proxy = PkiConfig.WebProxy
                });
            }

            services.AddSingleton<ITrustServicesManager, TrustServicesManagerService>();
            services.AddDataProtection();

            return new BrazilTrustServicesBuilder(services);
        }
    }
}
