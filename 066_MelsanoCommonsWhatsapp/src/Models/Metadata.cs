/*
 * Carries the display phone number and phone number id, both mapped from snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.Whatsapp.Models
{
    public class Metadata
    {
        [JsonProperty("display_phone_number")]
        public string DisplayPhoneNumber { get; set; }

        [JsonProperty("phone_number_id")]
        public string PhoneNumberId { get; set; }
    }
}
