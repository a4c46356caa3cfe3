/*
 * Adss OTP completion request that also requires a NewPin, inheriting State and both OTP fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class CompleteAdssPinRecoveryRequest : CompleteAdssOtpAuthRequest
    {
        [Required] 
        public string NewPin { get; set; }
    }
}
