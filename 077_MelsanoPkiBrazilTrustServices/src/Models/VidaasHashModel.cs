/*
 * Extends HashModel with a padding method field, which is serialized together with the inherited
 * hash fields.
 */
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class VidaasHashModel : HashModel
    {
        [JsonProperty("padding_method")]
        public string PaddingMethod { get; set; }
    }
}
