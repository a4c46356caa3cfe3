/*
 * Asks for signatures over a required list of hashes, with an optional certificate_alias; Required
 * checks only for null, so an empty hash list passes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Signatures
{
    public class SignatureRequestData
    {
        [JsonProperty("certificate_alias")]
        public string CertificateAlias { get; set; }

        [Required]
        [JsonProperty("hashes")]
        public List<ToSignHashData> Hashes { get; set; }
    }
}
