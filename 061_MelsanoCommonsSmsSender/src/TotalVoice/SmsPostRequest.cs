/*
 * JSON body for a TotalVoice SMS post, with a destination number and message text.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.TotalVoice
{
    internal class SmsPostRequest
    {
        [JsonProperty("numero_destino")]
        public string Number { get; set; }

        [JsonProperty("mensagem")]
        public string Message { get; set; }
    }
}
