/*
 * Maps a user discovery reply, which holds a status string and an array of slots, each with an
 * alias and a label. Slots stays null when the reply leaves it out.
 */
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal class UserDiscoveryResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("slots")]
        public SlotModel[] Slots { get; set; }
    }

    internal class SlotModel
    {
        [JsonProperty("slot_alias")]
        public string SlotAlias { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
