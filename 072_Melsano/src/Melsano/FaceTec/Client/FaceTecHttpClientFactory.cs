using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;

namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// FaceTec <see cref="IFaceTecHttpClient"/> http client factory
    /// </summary>
    public class FaceTecHttpClientFactory
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILoggerFactory loggerFactory;

        public FaceTecHttpClientFactory(
            IHttpClientFactory httpClientFactory,
            ILoggerFactory loggerFactory
            )
        {
            this.httpClientFactory = httpClientFactory;
            this.loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Create a new <see cref="IFaceTecHttpClient"/> instance from configured <see cref="FaceTecOptionsBase"/>
        /// </summary>
        /// <param name="clientName">Http client name</param>
        /// <param name="options">Options for FaceTec client</param>
        /// <returns>Constructed <see cref="FaceTecHttpClient"/> instance</returns>
        public IFaceTecHttpClient Create(string clientName, FaceTecOptions options)
        {
            // ApiKey, the prefix and the device key are read now, but the endpoint is read lazily.
            // CheckEnabled therefore runs at the first request and throws
            // InvalidOperationException when the integration is disabled or unconfigured.
            return new FaceTecHttpClient(
                httpClient: httpClientFactory.CreateClient(clientName),
                logger: loggerFactory.CreateLogger<FaceTecHttpClient>(),
                endpoint: new(() => options.CheckEnabled().Endpoint),
                apiKey: options.ApiKey, // null if not used
                pathPrefix: options.UsingProxyServer ? options.ProxyRoutePrefix : null, // null if not used
                deviceKeyIdentifierHeader: !options.UsingProxyServer ? options.DeviceKeyIdentifier : null // null if not used
                );
        }

        /// <summary>
        /// Create a new <see cref="IFaceTecHttpClient"/> instance from configured <see cref="FaceTecOptionsBase"/>
        /// </summary>
        /// <param name="clientName">Http client name</param>
        /// <param name="options">Options for FaceTec client</param>
        /// <returns>Constructed <see cref="FaceTecHttpClient"/> instance</returns>
        public IFaceTecHttpClient Create(
            string clientName, 
            string endpoint, 
            string? apiKey = null,
            string? pathPrefix = null,
            string? deviceKeyIdentifier = null)
        {

            // This overload applies no validation or mode rules, so the endpoint and headers are
            // used exactly as given.
            return new FaceTecHttpClient(
                httpClient: httpClientFactory.CreateClient(clientName),
                logger: loggerFactory.CreateLogger<FaceTecHttpClient>(),
                endpoint: new(() => endpoint),
                apiKey: apiKey,
                pathPrefix: pathPrefix,
                deviceKeyIdentifierHeader: deviceKeyIdentifier
                );
        }
    }
}
