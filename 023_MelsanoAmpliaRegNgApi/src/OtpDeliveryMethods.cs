/*
 * Channels for delivering a one-time password: e-mail or SMS, coded E and S.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum OtpDeliveryMethods
    {
        [Code("E")]
        Email = 1,
        [Code("S")]
        Sms = 2
    }
}
