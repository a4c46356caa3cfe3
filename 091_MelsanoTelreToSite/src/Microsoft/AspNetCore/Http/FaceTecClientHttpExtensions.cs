using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec;
using System.Linq;
using System.Net.Http;
namespace Microsoft.AspNetCore.Http
{
    public static class FaceTecClientHttpExtensions
    {
        /// <summary>
        /// Extract ApiHeaders from HttpRequest
        /// </summary>
        /// <param name="clientIpAddress">
        /// If provided will overwrite the client IP Address.
        /// You may want to use this to obscure sensible client IP Addresses.
        /// </param>
        public static FaceTecApiHeaders GetFaceTecApiHeaders(this HttpRequest request, string clientIpAddress = null)
        {
            // The client IP comes only from the parameter. It is never read from the request, so
            // it stays null unless passed.
            var headers = new FaceTecApiHeaders
            {
                ClientIpAddress = clientIpAddress,
            };

            // A null request or header collection yields headers carrying only the IP. Absent
            // headers leave their properties unset.
            if (request?.Headers != null)
            {
                if (request.Headers.ContainsKey("User-Agent"))
                {
                    headers.ClientUserAgent = request.Headers["User-Agent"].ToString();
                }

                if (request.Headers.ContainsKey("X-FaceTec-Session-State"))
                {
                    headers.SessionState = request.Headers["X-FaceTec-Session-State"].ToString();
                }

                if (request.Headers.ContainsKey("X-User-Agent"))
                {
                    headers.FaceTecUserAgent = request.Headers["X-User-Agent"].ToString();
                }
            }

            return headers;
        }
    }
}
