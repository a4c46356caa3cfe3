/*
 * JSON body reporting a transaction outcome: the session code, an integer status, an optional
 * description and the signed documents, each matched by ref_id and carried as base64 data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models
{
    public class UpdateTransactionRequest
    {
        [Required, MinLength(1)]
        [JsonProperty("code")]
        public string Code { get; init; } = "";
        [Required]
        [JsonProperty("status")]
        public int Status { get; init; }
        [JsonProperty("description")]
        public string? Description { get; init; }
        [Required]
        [JsonProperty("signed_documents")]
        public List<SignedDocument> SignedDocuments { get; init; } = [];
    }

    public sealed class SignedDocument
    {
        [Required, MinLength(1)]
        [JsonProperty("ref_id")]
        public required string RefId { get; init; }
        [Required, MinLength(1)]
        [JsonProperty("data")]
        public required string DataBase64 { get; init; }
    }
}
