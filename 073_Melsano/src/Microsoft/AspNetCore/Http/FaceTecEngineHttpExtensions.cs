using Melsano.FaceTec.Client;

namespace Microsoft.AspNetCore.Http
{
    public static class FaceTecEngineHttpExtensions
    {
        /// <summary>
        /// Builds the headers forwarded to the biometric server; an X-FT-IPAddress request header
        /// is used only when no clientIpAddress argument is given.
        /// </summary>
        public static FaceTecApiHeaders GetFaceTecServerApiHeaders(this HttpRequest request, string? clientIpAddress = default)
        {
            if (string.IsNullOrEmpty(clientIpAddress) && request?.Headers?.ContainsKey("X-FT-IPAddress") is true)
            {
                clientIpAddress = request.Headers["X-FT-IPAddress"].ToString();
            }

            var headers = request.GetFaceTecApiHeaders(clientIpAddress);

            // The session state is taken from the client's X-FaceTec-Session-State header and set
            // after the base headers are built, so it replaces whatever they held.
            if (request?.Headers?.ContainsKey("X-FaceTec-Session-State") is true)
            {
                headers.SessionState = request.Headers["X-FaceTec-Session-State"].ToString();
            }

            return headers;
        }
    }
}
