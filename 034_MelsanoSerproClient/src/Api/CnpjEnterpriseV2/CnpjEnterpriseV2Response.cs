/*
 * Newtonsoft.Json envelope that pairs the deserialized resultado payload with its signedResponse
 * block.
 */
using Melsano.SerproClient.Api.Answer;
using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.CnpjEnterpriseV2
{
    public class CnpjEnterpriseV2Response
    {
        [JsonProperty("resultado")]
        public CnpjEnterpriseV2Result Result { get; set; }
        /// <summary>
        /// Left null when the JSON has no signedResponse property.
        /// </summary>
        [JsonProperty("signedResponse")]
        public SignedResponse SignedResponse { get; set; }
    }
}
