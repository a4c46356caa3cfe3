/*
 * Mobile-number change body: the inherited user, client and profile ids plus the new number.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class ChangePhoneNumberRequest : UserAndClientIdRequest
    {
        [JsonProperty("user_mobile")]
        public string UserMobile { get; set; }
    }
}
