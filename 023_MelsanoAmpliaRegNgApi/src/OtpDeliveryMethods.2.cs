/*
 * OTP delivery channels: Email is 1 with code E, Sms is 2 with code S.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OtpDeliveryMethods
    {
        [Melsano.DataAnnotations.Code("E")]
        Email = 1,
        [Melsano.DataAnnotations.Code("S")]
        Sms
    }
}
