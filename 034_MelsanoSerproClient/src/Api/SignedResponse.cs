/*
 * Signature (assinatura) paired with the base64 response text it goes with.
 */
using Newtonsoft.Json;

namespace Melsano.SerproClient.Api
{
    public class SignedResponse
    {
        /// <summary>
        /// Still base64 text; it is not decoded here.
        /// </summary>
        [JsonProperty("responseBase64")]
        public string RawResponse { get; set; }
        [JsonProperty("assinatura")]
        public string Stamp { get; set; }
    }
}
