/*
 * Builds an OpenConsent provider for a named instance, handing each one a fresh named HTTP client
 * and the same token cache that this factory received.
 */
using System.Net.Http;

namespace Melsano.PgccService.OpenConsent
{
    /// <summary>Factory to create <see cref="OpenConsentProvider"/></summary>
    internal class OpenConsentProviderFactory : IPgccServiceProviderFactory<OpenConsentOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Shared by every provider this factory creates, so providers with the same endpoint, CNPJ
        /// and secret reuse one access token.
        /// </summary>
        private readonly OpenConsentTokenCache tokenCache;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="httpClientFactory">HTTP client factory</param>
        /// <param name="tokenCache">Access token cache</param>
        public OpenConsentProviderFactory(IHttpClientFactory httpClientFactory, OpenConsentTokenCache tokenCache)
        {
            this.httpClientFactory = httpClientFactory;
            this.tokenCache = tokenCache;
        }

        /// <inheritdoc />
        public IPgccServiceProvider CreateProvider(string name, OpenConsentOptions options)
        {
            // The client name is the prefix plus the instance name, such as
            // "Melsano.PgccService:MyInstance"; the provider disposes this client when it is
            // disposed.
            return new OpenConsentProvider(options, httpClientFactory.CreateClient(PgccServiceConstants.HttpClientNamePrefix + name), tokenCache);
        }
    }
}
