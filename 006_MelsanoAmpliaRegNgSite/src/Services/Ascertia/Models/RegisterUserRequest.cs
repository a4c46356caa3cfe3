/*
 * Registration body: besides the inherited ids it carries name, password, email and mobile, and
 * unlike the OTP fields each of these is written even when null.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class RegisterUserRequest : UserAndClientIdRequest
    {
        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("user_password")]
        public string UserPassword { get; set; }

        [JsonProperty("user_email")]
        public string UserEmail { get; set; }

        [JsonProperty("user_mobile")]
        public string UserMobile { get; set; }
    }
}
