using Melsano.FaceTec.Client;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// The site's FaceTec server client: the HTTP calls of the FaceTec client (without per-call
    /// headers), the configured endpoint and the V10 face map public key export.
    /// </summary>
    public class FaceTecHttpClient : IFaceTecHttpClient
    {
        private readonly Melsano.FaceTec.Client.IFaceTecHttpClient httpClient;
        private readonly Lazy<string> endpoint;

        public FaceTecHttpClient(Melsano.FaceTec.Client.IFaceTecHttpClient httpClient, Lazy<string> endpoint)
        {
            this.httpClient = httpClient;
            this.endpoint = endpoint;
        }

        public HttpRequestMessage CreateApiRequest(HttpMethod method, string route, object content = null)
            => httpClient.CreateApiRequest(method, route, null, content);

        public Task<ReturnType> ApiGetAsync<ReturnType>(string route, CancellationToken cancellationToken = default)
            => httpClient.ApiGetAsync<ReturnType>(route, null, cancellationToken);

        public Task<ReturnType> ApiPostAsync<ReturnType>(string route, object content = null, CancellationToken cancellationToken = default)
            => httpClient.ApiPostAsync<ReturnType>(route, null, content, cancellationToken);

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
            => httpClient.SendAsync(request, cancellationToken);

        public Task<FaceTecV10ServerFaceMapPublicKeyResponse> ExportFaceMapPublicKeyAsync(CancellationToken cancellationToken = default)
            => ApiGetAsync<FaceTecV10ServerFaceMapPublicKeyResponse>(FaceTecEndpoints.ExportFaceMapPublicKey, cancellationToken);

        public string GetEndpoint() => endpoint.Value;
    }

    /// <summary>
    /// Builds the site's FaceTec client on the FaceTec client's factory; like it, the endpoint is
    /// read (and the integration checked as enabled) at first use.
    /// </summary>
    public class FaceTecHttpClientFactory
    {
        private readonly Melsano.FaceTec.Client.FaceTecHttpClientFactory factory;

        public FaceTecHttpClientFactory(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            factory = new Melsano.FaceTec.Client.FaceTecHttpClientFactory(httpClientFactory, loggerFactory);
        }

        public IFaceTecHttpClient Create(string clientName, FaceTecOptions options)
            => new FaceTecHttpClient(factory.Create(clientName, options), new Lazy<string>(() => options.CheckEnabled().Endpoint));
    }
}
