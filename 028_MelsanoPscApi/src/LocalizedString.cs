/*
 * Holds a required Default text plus optional Portuguese, English and Spanish texts serialized as
 * pt, en and es, and picks one by locale.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api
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


        /// <summary>
        /// Matches the locale exactly and case-sensitively, so "pt-BR", "EN" or null fall to
        /// Default; a missing translation also falls back, so the result is null only when Default
        /// is.
        /// </summary>
        public string ToLocalizedString(string locale)
        {
            switch (locale)
            {
                case "pt":
                    return Portuguese ?? Default;
                case "en":
                    return English ?? Default;
                case "es":
                    return Spanish ?? Default;
                default:
                    return Default;
            }
        }
    }
}
