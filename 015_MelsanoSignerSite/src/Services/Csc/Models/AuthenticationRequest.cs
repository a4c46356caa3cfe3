/*
 * Body for the password login call, carrying the client's own id and secret under the JSON names
 * the service expects.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class AuthenticationRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
    }
}
