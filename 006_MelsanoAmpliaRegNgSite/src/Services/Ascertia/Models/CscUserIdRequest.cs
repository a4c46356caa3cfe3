/*
 * Credential-list body whose only field is written as userID, not user_id.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;

public class CscUserIdRequest
{
    [JsonProperty("userID")]
    public string UserId { get; set; }
}
