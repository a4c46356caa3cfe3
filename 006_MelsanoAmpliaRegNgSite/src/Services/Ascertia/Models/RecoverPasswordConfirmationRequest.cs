/*
 * Adds the new password to the OTP confirmation body when password recovery is finished.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;

public class RecoverPasswordConfirmationRequest : OtpConfirmationRequest
{
    [JsonProperty("user_password")]
    public string UserPassword { get; set; }
}
