/*
 * Adds client_id and an optional profile_id to the user id; profile_id is left out when null,
 * while client_id is written even as null.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class UserAndClientIdRequest : UserIdRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("profile_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ProfileId { get; set; }
    }
}
