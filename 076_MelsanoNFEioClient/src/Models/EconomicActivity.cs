/*
 * JSON shape of one economic activity entry: a type label and an integer code.
 */
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class EconomicActivity
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }
    }
}
