/*
 * Builds a TigoProvider for each named instance. All instances share the general SMS options and
 * the logger factory. Each gets its own HTTP client, named "Melsano.Commons.SmsSender:" plus the
 * instance name.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender.Tigo
{
    internal class TigoProviderFactory : ISmsSenderProviderFactory<TigoOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILoggerFactory loggerFactory;
        /// <summary>
        /// The same IOptions object goes to every provider, so the sensitive-data logging switch
        /// applies to all Tigo instances.
        /// </summary>
        private readonly IOptions<SmsSenderServicesOptions> generalOptions;

        public TigoProviderFactory(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, IOptions<SmsSenderServicesOptions> generalOptions)
        {
            this.httpClientFactory = httpClientFactory;
            this.loggerFactory = loggerFactory;
            this.generalOptions = generalOptions;
        }


        public ISmsSenderProvider CreateProvider(string name, TigoOptions options)
        {
            // The created provider owns this client and disposes it in its own Dispose.
            return new TigoProvider(
                httpClientFactory.CreateClient("Melsano.Commons.SmsSender:" + name),
                options,
                generalOptions,
                loggerFactory.CreateLogger<TigoProvider>());
        }
    }
}
