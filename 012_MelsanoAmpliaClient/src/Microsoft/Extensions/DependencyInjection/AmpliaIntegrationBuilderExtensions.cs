/*
 * Binds an IConfigurationSection to AmpliaOptions on the builder's service collection and returns
 * the same builder so calls can chain.
 */
using Melsano.Amplia.Client;
using Melsano.Spa.Api;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AmpliaIntegrationBuilderExtensions
    {
        public static IAmpliaIntegrationBuilder Configure(
            this IAmpliaIntegrationBuilder builder,
            IConfigurationSection configuration)
        {
            builder.Services.Configure<AmpliaOptions>(configuration);
            return builder;
        }
    }
}
