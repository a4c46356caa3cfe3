/*
 * JSON shape of the approximate tax data attached to an invoice: source, version and a single
 * total rate.
 */
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class ApproximateTaxModel
    {
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("totalRate")]
        public double TotalRate { get; set; }
    }
}
