/*
 * Confirmation body carrying one-time codes; a null code is left out of the JSON, so a caller can
 * send the SMS code, the email code or both.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class OtpConfirmationRequest : UserAndClientIdRequest
    {
        [JsonProperty("sms_otp", NullValueHandling = NullValueHandling.Ignore)]
        public string SmsOtp { get; set; }

        [JsonProperty("email_otp", NullValueHandling = NullValueHandling.Ignore)]
        public string EmailOtp { get; set; }
    }
}
