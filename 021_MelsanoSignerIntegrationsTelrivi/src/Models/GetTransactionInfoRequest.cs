/*
 * JSON request body holding one session code, which is required and must be non-empty.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models
{
    public class GetTransactionInfoRequest
    {
        [Required, MinLength(1)] [JsonProperty("code")]
        public required string Code { get; init; }
    }
}
