/*
 * Answers a signature request with the certificate alias and a list of SignatureModel results,
 * both required, serialized as certificate_alias and signatures.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Signatures
{
    public class SignatureResponseModel
    {
        [Required]
        [JsonProperty("certificate_alias")]
        public string CertificateAlias { get; set; }

        [Required]
        [JsonProperty("signatures")]
        public List<SignatureModel> Signatures { get;set; }

    }
}
