/*
 * Registers a named HttpClient and the client as a singleton IDatavalidService, and returns a
 * builder for further setup.
 */
using System.Net.Http;
using Melsano.Datavalid.Client;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DatavalidServiceCollectionExtensions
    {
        private const string ClientName = "datavalid";

        public static IDatavalidIntegrationBuilder AddDatavalid(this IServiceCollection services)
        {
            services.AddHttpClient(ClientName);
            // As a singleton, the client keeps one HttpClient and one cached token for the
            // container's life; options.Value is read only on the first request, so options
            // configured after this call still apply.
            services.AddSingleton<IDatavalidService, DatavalidClient>(serviceProvider =>
                {
                    var options = serviceProvider.GetRequiredService<IOptions<DatavalidOptions>>();
                    var httpClientFactory = serviceProvider.GetRequiredService<IHttpClientFactory>();
                    return new DatavalidClient(
                        httpClientFactory.CreateClient(ClientName),
                        () => options.Value);
                }
            );
            return new DatavalidIntegrationBuilder(services);
        }
    }
}
