/*
 * Turns an incoming ASP.NET Core request into a FaceTecApiHeaders value by copying three request
 * headers next to the client IP the caller passes in.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.FaceTec.Client
{
    public static class HttpExtensions
    {
        public static FaceTecApiHeaders GetFaceTecApiHeaders(this HttpRequest request, string clientIpAddress = null)
        {
            FaceTecApiHeaders facetecApiHeaders = new FaceTecApiHeaders
            {
                ClientIpAddress = clientIpAddress,
            };

            // A null request or header collection is tolerated and gives back an object with only
            // the IP set.
            if (request?.Headers != null)
            {
                // Each header is copied only when present, so missing headers leave their property
                // null.
                if (request.Headers.ContainsKey("User-Agent"))
                {
                    // If the header was sent more than once, its values come back joined with
                    // commas.
                    facetecApiHeaders.ClientUserAgent = request.Headers["User-Agent"].ToString();
                }

                if (request.Headers.ContainsKey("X-FaceTec-Session-State"))
                {
                    facetecApiHeaders.SessionState= request.Headers["X-FaceTec-Session-State"].ToString();
                }

                if (request.Headers.ContainsKey("X-User-Agent"))
                {
                    facetecApiHeaders.FaceTecUserAgent = request.Headers["X-User-Agent"].ToString();
                }
            }

            return facetecApiHeaders;
        }
    }
}
