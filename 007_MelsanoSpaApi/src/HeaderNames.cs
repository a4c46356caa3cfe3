/*
 * Holds the HTTP header name that carries public-key authentication session state.
 */
namespace Melsano.Spa.Api
{
    public static class HeaderNames
    {
        public const string PublicKeyAuthenticationSessionState = "X-Public-Key-Auth-Session-State";
    }
}
