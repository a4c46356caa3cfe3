/*
 * Abstraction over HTTP calls to a FaceTec server. A caller can build a request for a route and
 * send it, or use the typed GET and POST helpers, which return a result of the requested type.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public interface IFaceTecHttpClient
    {
        HttpRequestMessage CreateApiRequest(HttpMethod method, string route, object content = null);
        Task<ReturnType> ApiGetAsync<ReturnType>(string route, CancellationToken cancellationToken = default);
        /// <summary>
        /// Content and the cancellation token are both optional, so the signature allows a POST
        /// with no body.
        /// </summary>
        Task<ReturnType> ApiPostAsync<ReturnType>(string route, object content = null, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default);
        Task<FaceTecV10ServerFaceMapPublicKeyResponse> ExportFaceMapPublicKeyAsync(CancellationToken cancellationToken = default);
        string GetEndpoint();
    }
}
