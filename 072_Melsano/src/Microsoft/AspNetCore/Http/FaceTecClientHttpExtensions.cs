/*
 * Copies the incoming request's User-Agent, session-state and FaceTec user-agent headers into a
 * FaceTecApiHeaders object, so that a later FaceTecHttpClient call can forward them under the same
 * names.
 */
using Melsano.FaceTec.Client;
using Microsoft.Extensions.Primitives;

namespace Microsoft.AspNetCore.Http
{
    public static class FaceTecClientHttpExtensions
    {
        public static FaceTecApiHeaders GetFaceTecApiHeaders(this HttpRequest request, string clientIpAddress = null)
        {
            // The client IP comes only from the argument, never from the request's own headers. A
            // null request or a missing header leaves the matching property null.
            FaceTecApiHeaders headers = new FaceTecApiHeaders() { ClientIpAddress = clientIpAddress };
            if (request?.Headers != null)
            {
                if (request.Headers.ContainsKey(FaceTecClientConstants.ClientUserAgentHeader))
                {
                    // StringValues.ToString joins several values of the same header with commas.
                    headers.ClientUserAgent = request.Headers[FaceTecClientConstants.ClientUserAgentHeader].ToString();
                }
                if (request.Headers.ContainsKey(FaceTecClientConstants.SessionStateHeader))
                {
                    headers.SessionState = request.Headers[FaceTecClientConstants.SessionStateHeader].ToString();
                }
                if (request.Headers.ContainsKey(FaceTecClientConstants.FaceTecUserAgentHeader))
                {
                    headers.FaceTecUserAgent = request.Headers[FaceTecClientConstants.FaceTecUserAgentHeader].ToString();
                }
            }
            return headers;
        }
    }
}
