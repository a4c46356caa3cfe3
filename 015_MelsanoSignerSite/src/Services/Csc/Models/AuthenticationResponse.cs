/*
 * Token reply read by both password login and code exchange; RefreshToken is nullable, and a
 * missing expires_in leaves ExpiresIn at 0.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class AuthenticationResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
