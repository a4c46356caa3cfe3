/*
 * Wraps one hash for a JSON body, and Newtonsoft writes the byte array as a Base64 string under
 * hashBase64.
 */
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class GovBRHashModel
    {
        [JsonProperty("hashBase64")]
        public byte[] ToSignHash { get; set; }
    }
}
