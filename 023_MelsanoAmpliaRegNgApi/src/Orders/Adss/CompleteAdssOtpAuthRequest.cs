/*
 * Adss OTP request carrying the session State plus both an SMS and an email code, all three
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class CompleteAdssOtpAuthRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        public string SmsOtp { get; set; }
        [Required]
        public string EmailOtp { get; set; }
    }
}
