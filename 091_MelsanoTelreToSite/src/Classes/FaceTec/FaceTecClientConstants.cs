using System.Linq;
using System.Text;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// Constant values used by both the Client &amp; Server SDKs
    /// </summary>
    public static class FaceTecClientConstants
    {
        /// <summary>
        /// The standard user agent header, read from the end user's browser.
        /// </summary>
        public const string ClientUserAgentHeader = "User-Agent";

        /// <summary>
        /// The header containing the client's Ip address, from the server-proxy. 
        /// (On the client, it uses the regular <see cref="ClientUserAgentHeader"/>).
        /// </summary>
        public const string ClientIpAddressHeader = "X-FT-IPAddress";

        /// <summary>
        /// FaceTec header with user agent information 
        /// </summary>
        public const string FaceTecUserAgentHeader = "X-User-Agent";

        /// <summary>
        /// Header name carrying the device key identifier.
        /// </summary>
        public const string DeviceKeyHeader = "X-Device-Key";


        /// <summary>
        /// FaceTec header with session state (only used by the FaceTec-Browser SDK)
        /// </summary>
        public const string SessionStateHeader = "X-FaceTec-Session-State";

        /// <summary>
        /// Encoding used to read FaceTec response bodies as text.
        /// </summary>
        public static readonly Encoding ResponseEncoding = Encoding.UTF8;
    }
}
