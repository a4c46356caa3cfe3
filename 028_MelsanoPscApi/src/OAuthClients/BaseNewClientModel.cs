/*
 * Returns a newly created client's credentials as client_id and client_secret, both required.
 */
using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class BaseNewClientModel
    {

        [Required]
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [Required]
        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
    }
}
