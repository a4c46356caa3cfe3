/*
 * Binds trust service options from a configuration section by registering a
 * TrustServicesConfigurator as an options configurator.
 */
using Melsano.Pki.BrazilTrustServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BrazilTrustServicesBuilderExtensions
    {
        public static IBrazilTrustServicesBuilder Configure(
            this IBrazilTrustServicesBuilder builder, IConfigurationSection configurationSection)
        {
            builder.Services.AddSingleton<IConfigureOptions<TrustServicesOptions>>(
                new TrustServicesConfigurator(configurationSection));
            // Returns the same builder so that calls can be chained.
            return builder;
        }
    }
}
