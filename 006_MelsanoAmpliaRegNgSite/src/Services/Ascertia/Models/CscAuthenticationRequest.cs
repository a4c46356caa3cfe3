/*
 * Login body with the configured client id and secret; the user's own credentials are sent
 * separately in a Basic header.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class CscAuthenticationRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
    }
}
