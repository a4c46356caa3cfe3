/*
 * JSON reply from Tigo; a message equal to "success", in any case, means the send worked.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Tigo
{
    internal class TigoResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
