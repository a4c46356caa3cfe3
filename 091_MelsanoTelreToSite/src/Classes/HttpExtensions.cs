using Melsano.TelreTo.Site.Classes.FaceTec;
using Microsoft.AspNetCore.Http;
using System.Linq;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Reads the FaceTec request headers into a FaceTecApiHeaders, choosing where the client IP
    /// address comes from.
    /// </summary>
    public static class HttpExtensions
    {
        /// <summary>
        /// Gets a <see cref="FaceTecApiHeaders"/> instance with headers the client may have sent, from an HttpRequest.
        /// Note: don't trust this information for critical matters as the client (end user) can override them (spoof).
        /// </summary>
        public static FaceTecApiHeaders GetFaceTecClientApiHeaders(this HttpRequest request, string clientIpAddress = null)
        {
            // IP from connection info
            if (clientIpAddress == null)
            {
                // The connection's remote address is only a fallback, used when the caller passed
                // no IP address.
                clientIpAddress = request.HttpContext.Connection?.RemoteIpAddress?.ToString();
            }

            var apiHeaders = request.GetFaceTecApiHeaders(clientIpAddress);

            if (request?.Headers?.ContainsKey(FaceTecClientConstants.SessionStateHeader) == true)
            {
                // StringValues.ToString joins repeated header values with commas, so a header sent
                // twice gives one combined string.
                apiHeaders.SessionState = request.Headers[FaceTecClientConstants.SessionStateHeader].ToString();
            }

            return apiHeaders;
        }

        /// <summary>
        /// Gets a <see cref="FaceTecApiHeaders"/> instance with headers the proxy server may have sent, from an <see cref="HttpRequest" /> such as in an MVC AciontController method
        /// </summary>
        public static FaceTecApiHeaders GetFaceTecServerApiHeaders(this HttpRequest request, string clientIpAddress = null)
        {
            // Read the client's IP address header
            if (request?.Headers?.ContainsKey(FaceTecClientConstants.ClientIpAddressHeader) == true && clientIpAddress == null)
            {
                // An explicit clientIpAddress argument always wins over the header. The header
                // value is used exactly as the caller sent it.
                clientIpAddress = request.Headers[FaceTecClientConstants.ClientIpAddressHeader].ToString();
            }

            // Passing the IP along means the connection address is read only when neither an
            // argument nor the header supplied one.
            return request.GetFaceTecClientApiHeaders(clientIpAddress: clientIpAddress);
        }
    }
}
