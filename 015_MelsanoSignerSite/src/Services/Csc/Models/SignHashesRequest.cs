/*
 * Body for the hash-signing call. Json.NET writes each byte[] hash as a Base64 string, and the
 * algorithm fields hold OIDs and may be null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Csc.Models
{
    public class SignHashesRequest
    {
        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }

        [JsonProperty("numSignatures")]
        public int NumberOfSignatures { get; set; }

        [JsonProperty("hash")]
        public List<byte[]> Hashes { get; set; }

        [JsonProperty("hashAlgo")]
        public string HashAlgorithm { get; set; }

        [JsonProperty("signAlgo")]
        public string SignAlgorithm { get; set; }

        [JsonProperty("SAD")]
        public string SignatureActivationData { get; set; }
    }
}
