/*
 * Defines the JSON body of a signature request, made of one certificate alias plus a list of hash
 * entries, each with an id, alias, hash bytes, algorithm name and signature format.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class SignatureRequest
    {
        [JsonProperty("certificate_alias")]
        public string CertificateAlias { get; set; }

        [JsonProperty("hashes")]
        public List<HashModel> Hashes { get; set; }
    }

    /// <summary>
    /// Not sealed, because VidaasHashModel derives from it to add a padding field.
    /// </summary>
    internal class HashModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Newtonsoft writes this array as a Base64 string.
        /// </summary>
        [JsonProperty("hash")]
        public byte[] Hash { get; set; }

        [JsonProperty("hash_algorithm")]
        public string HashAlgorithm { get; set; }

        [JsonProperty("signature_format")]
        public string SignatureFormat { get; set; }
    }
}
