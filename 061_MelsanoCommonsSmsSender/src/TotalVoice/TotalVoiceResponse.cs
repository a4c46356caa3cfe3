/*
 * JSON reply from TotalVoice, with status code, success flag, numeric motive and a message text.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.TotalVoice
{
    internal class TotalVoiceResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("sucesso")]
        public bool Success { get; set; }

        [JsonProperty("motivo")]
        public int Motive { get; set; }

        [JsonProperty("mensagem")]
        public string Message { get; set; }
    }
}
