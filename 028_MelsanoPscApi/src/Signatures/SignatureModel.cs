/*
 * One signature result keyed by a required id; raw_signature is left out of the JSON when
 * SignatureRaw is null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Signatures
{
    public class SignatureModel
    {
        [Required]
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("raw_signature", NullValueHandling = NullValueHandling.Ignore)]
        public string SignatureRaw { get; set; }
    }
}
