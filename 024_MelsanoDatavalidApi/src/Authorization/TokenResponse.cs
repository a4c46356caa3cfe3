/*
 * Carries the scope, token type, lifetime and access token read from an authorization reply.
 */
using Newtonsoft.Json;

namespace Melsano.Datavalid.Api.Authorization
{
    public class TokenResponse
    {
        public string Scope { get; set; }
        public string TokenType { get; set; }
        public int ExpiresIn { get; set; }
        public string AccessToken { get; set; }
    }
}
