/*
 * Registers SerproService as a typed HttpClient client and SerproAuthenticator as a singleton.
 * Then returns a builder that exposes the same collection for further setup such as Configure.
 */
using Melsano.SerproClient;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SerproServiceCollectionExtensions
    {
        public static ISerproClientBuilder AddSerproClient(this IServiceCollection services)
        {
            services.AddHttpClient<ISerproService, SerproService>();
            // Singleton lifetime means every SerproService instance shares one authenticator and
            // therefore one cached token.
            services.AddSingleton<ISerproAuthenticator, SerproAuthenticator>();

            return new SerproClientBuilder(services);
        }
    }

    internal class SerproClientBuilder : ISerproClientBuilder
    {
        public IServiceCollection Services { get; }

        public SerproClientBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
