/*
 * Header names used both when building outgoing requests and when copying incoming ones, plus
 * UTF-8, which FaceTecHttpClient uses to encode outgoing JSON bodies despite its response-oriented
 * name.
 */
using System.Text;

namespace Melsano.FaceTec.Client
{
    public static class FaceTecClientConstants
    {
        public const string ClientUserAgentHeader = "User-Agent";
        public const string ClientIpAddressHeader = "X-FT-IPAddress";
        public const string FaceTecUserAgentHeader = "X-User-Agent";
        public const string DeviceKeyHeader = "X-Device-Key";
        public const string SessionStateHeader = "X-FaceTec-Session-State";
        public static readonly System.Text.Encoding ResponseEncoding = System.Text.Encoding.UTF8;
    }
}
