using Melsano.FaceTec.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class FaceTecClientCollectionExtensions
    {
        /// <summary>
        /// Registers FaceTec integration services.
        /// </summary>
        /// <param name="services"></param>
        /// <returns></returns>
        public static IFaceTecClientIntegrationBuilder AddFaceTecClient(
            this IServiceCollection services)
        {
            // The factory is a singleton holding only the injected IHttpClientFactory and
            // ILoggerFactory. Options arrive per Create call, so it carries no per-client state.
            services.AddSingleton<FaceTecHttpClientFactory>();

            // Register a default <see cref="IFaceTecHttpClient"/> implementation for dependency injection
            // via <see cref="FaceTecHttpClientFactory"/>, which uses the application configuration through DI
            services.AddTransient<IFaceTecHttpClient>(s =>
                s.GetRequiredService<FaceTecHttpClientFactory>().Create("FaceTecHttpClient",
                    s.GetRequiredService<IOptions<FaceTecOptions>>().Value));

            // FaceTecClient also needs IMemoryCache, which this method does not register.
            services.AddTransient<IFaceTecClient, FaceTecClient>();

            // return builder to use fluent api for configuration
            return new FaceTecClientIntegrationBuilder(services);
        }

    }
}
