/*
 * Outcome returned for a transaction update; unlike the other fields, RedirectUrl has a setter and
 * can be changed after construction.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models
{
    public class UpdateTransactionResponse
    {
        [JsonProperty("status")]
        public required int Status { get; init; }
        [JsonProperty("description")]
        public string? Description { get; init; }
        [JsonProperty("redirect_url")]
        public required string RedirectUrl { get; set; }

    }
}
