/*
 * Describes one hash to sign, serialized in snake_case: id, alias, hash bytes, hash algorithm name
 * and signature format, each marked required. Newtonsoft reads and writes the hash bytes as a
 * base64 string.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Signatures
{
    public class ToSignHashData
    {
        [Required]
        [JsonProperty("id")]
        public string Id { get; set; }

        [Required]
        [JsonProperty("alias")]
        public string Alias { get; set; }

        [Required]
        [JsonProperty("hash")]
        public byte[] Hash { get; set; }

        [Required]
        [JsonProperty("hash_algorithm")]
        public string HashAlgorithm { get; set; }

        [Required]
        [JsonProperty("signature_format")]
        public SignatureFormats SignatureFormat { get; set; }
    }
}
