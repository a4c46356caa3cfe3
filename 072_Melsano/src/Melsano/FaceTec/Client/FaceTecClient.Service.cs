/*
 * Gives the client the older IFaceTecService shape. It routes the session-token and 3D-liveness
 * calls through one FaceTecHttpClient. The API key, proxy prefix and device key header are read
 * once from the options when the client is built. The endpoint is read lazily on the first
 * request, and the options are checked at that point. Each call builds its own client headers from
 * the request and the caller's IP address and user agent.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.FaceTec.Api.Liveness;
using Microsoft.Extensions.Logging.Abstractions;

namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// The older <see cref="IFaceTecService"/> face of the client, as AddFaceTec registers it: built on one
    /// <see cref="HttpClient"/> and the options read through <c>options</c>, calling the same FaceTec routes.
    /// </summary>
    internal partial class FaceTecClient : IFaceTecService
    {
        public FaceTecClient(HttpClient httpClient, Func<FaceTecOptions> options)
        {
            // The Lazy defers both the CheckEnabled call and the endpoint lookup until a request
            // first needs the endpoint.
            this.options = new Lazy<FaceTecOptions>(() => options().CheckEnabled());
            // This snapshot is read eagerly, so a later change to the API key or proxy settings is
            // not picked up by this instance.
            var current = options();
            this.httpClient = new FaceTecHttpClient(
                httpClient: httpClient,
                logger: NullLogger<FaceTecHttpClient>.Instance,
                endpoint: new(() => this.options.Value.Endpoint),
                apiKey: current.ApiKey,
                pathPrefix: current.UsingProxyServer ? current.ProxyRoutePrefix : null,
                deviceKeyIdentifierHeader: !current.UsingProxyServer ? current.DeviceKeyIdentifier : null);
        }

        public Task<Api.Liveness.FaceTecSessionTokenResponse> SessionToken(FaceTecBaseRequest request, string clientIpAddress, string clientUserAgent) =>
            httpClient.ApiGetAsync<Api.Liveness.FaceTecSessionTokenResponse>(FaceTecEndpoints.SessionToken, getHeaders(request, clientIpAddress, clientUserAgent));

        public Task<FaceTecLiveness3DResponse> Liveness3D(FaceTecLiveness3DRequest request, string clientIpAddress, string clientUserAgent) =>
            httpClient.ApiPostAsync<FaceTecLiveness3DResponse>(FaceTecEndpoints.Liveness3d, getHeaders(request, clientIpAddress, clientUserAgent), request.Liveness3DParameters);

        /// <summary>
        /// A null request is tolerated: FaceTecUserAgent is then null, while the IP address and
        /// user agent are still sent.
        /// </summary>
        private static FaceTecApiHeaders getHeaders(FaceTecBaseRequest request, string clientIpAddress, string clientUserAgent) => new FaceTecApiHeaders
        {
            ClientIpAddress = clientIpAddress,
            ClientUserAgent = clientUserAgent,
            FaceTecUserAgent = request?.FaceTecUserAgent,
        };
    }
}
