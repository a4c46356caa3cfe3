/*
 * Registers a named HTTP client and the Cloudhub service, then returns a builder for further
 * configuration.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Cloudhub.ClientCore
{
    public static class DatavalidServiceCollectionExtensions
    {
        public static ICloudhubIntegrationBuilder AddCloudhub(this IServiceCollection services)
        {
            // The name must match the one CloudhubService passes to CreateClient, which is its
            // type's full name.
            services.AddHttpClient(typeof(CloudhubService).FullName);
            services.AddTransient<ICloudhubService, CloudhubService>();

            return new CloudhubIntegrationBuilder(services);
        }
    }
}
