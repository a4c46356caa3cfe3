/*
 * Plain settable holder for token reply fields; nothing here checks or converts any value.
 */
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
