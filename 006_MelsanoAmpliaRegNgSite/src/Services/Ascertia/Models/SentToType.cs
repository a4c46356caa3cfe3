/*
 * Two OTP delivery channels, e-mail and SMS, numbered 0 and 1.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public enum SentToType
    {
        EMAIL_OTP,
        SMS_OTP
    }
}
