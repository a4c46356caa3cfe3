/*
 * Maps a signature reply, which holds the certificate alias used and a list of signatures, each
 * with an id and raw signature bytes that Newtonsoft reads from a Base64 string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class SignatureResponse
    {
        [JsonProperty("certificate_alias")]
        public string CertificateAlias { get; set; }

        [JsonProperty("signatures")]
        public List<SignatureModel> Signatures { get; set; }
    }

    internal class SignatureModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("raw_signature")]
        public byte[] RawSignature { get; set; }
    }
}
