/*
 * Body naming a user under the JSON name userID, used for the credential list call.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class UserIdRequest
    {
        [JsonProperty("userID")]
        public string UserId { get; set; }
    }

}
