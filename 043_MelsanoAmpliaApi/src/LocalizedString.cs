/*
 * Text with a required Default plus optional Portuguese, English and Spanish variants.
 * Newtonsoft.Json serializes the variants under the keys pt, en and es.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api
{
    public class LocalizedString
    {
        [Required]
        public string Default { get; set; }

        [JsonProperty("pt")]
        public string Portuguese { get; set; }

        [JsonProperty("en")]
        public string English { get; set; }

        [JsonProperty("es")]
        public string Spanish { get; set; }
    }
}
