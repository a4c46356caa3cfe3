/*
 * Key-pair body naming the key alias and carrying the user's password, used for both key
 * generation and CSR requests.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class KeyPairRequest : UserAndClientIdRequest
    {
        [JsonProperty("user_password")]
        public string UserPassword { get; set; }

        [JsonProperty("key_alias")]
        public string KeyAlias { get; set; }
    }
}
