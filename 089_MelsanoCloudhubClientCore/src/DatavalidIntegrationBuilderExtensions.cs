/*
 * Binds a configuration section onto the Cloudhub options and returns the same builder, so
 * registration calls can be chained.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;


namespace Melsano.Cloudhub.ClientCore
{
    public static class DatavalidIntegrationBuilderExtensions
    {
        public static ICloudhubIntegrationBuilder Configure(
            this ICloudhubIntegrationBuilder builder,
            IConfigurationSection configuration)
        {
            // CloudhubService receives these bound values through its injected
            // IOptions<CloudhubOptions>.
            builder.Services.Configure<CloudhubOptions>(configuration);

            return builder;
        }
    }
}
