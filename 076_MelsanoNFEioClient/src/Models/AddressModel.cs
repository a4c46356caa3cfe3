/*
 * JSON shape of a postal address, with each property mapped to the camel-case key in its
 * JsonProperty attribute; every value, including the street number, stays a string.
 */
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class AddressModel
    {
        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("additionalInformation")]
        public string AdditionalInformation { get; set; }

        /// <summary>
        /// City is a nested object with its own code and name, not a plain string like State.
        /// </summary>
        [JsonProperty("city")]
        public CityModel City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("district")]
        public string District { get; set; }
    }
}
