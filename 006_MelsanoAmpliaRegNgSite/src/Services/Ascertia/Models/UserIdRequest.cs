/*
 * Root of the request hierarchy: it adds the user_id field that every derived body inherits.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class UserIdRequest
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }
    }
}
