/*
 * Creates GCP providers for the blob storage builder. Each CreateProvider call returns a new
 * GcpBlobStorageProvider over the given options, wrapped as a fixed IOptions, and shares the
 * factory's logger factory, resource manager and HTTP client factory with it. Each provider
 * therefore builds its own storage client on first use.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.Gcp
{
    internal class GcpBlobStorageProviderFactory : IBlobStorageProviderFactory<GcpBlobStorageOptions>
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IBlobStorageResourceManager resorceManager;
        private readonly IHttpClientFactory httpClientFactory;

        public GcpBlobStorageProviderFactory(ILoggerFactory loggerFactory, IBlobStorageResourceManager resorceManager, IHttpClientFactory httpClientFactory)
        {
            this.loggerFactory = loggerFactory;
            this.resorceManager = resorceManager;
            this.httpClientFactory = httpClientFactory;
        }
        public IBlobStorageProvider CreateProvider(string name, GcpBlobStorageOptions options)
        {
            return new GcpBlobStorageProvider(new OptionsWrapper<GcpBlobStorageOptions>(options), loggerFactory, resorceManager, httpClientFactory);
        }
    }
}
