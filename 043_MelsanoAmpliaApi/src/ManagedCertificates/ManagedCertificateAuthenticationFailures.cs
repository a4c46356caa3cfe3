using Melsano.DataAnnotations;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// WrongPinOrPuk is zero, so a default value reads as that failure and not as success.
    /// </summary>
    public enum ManagedCertificateAuthenticationFailures
    {
        WrongPinOrPuk = 0,
        PinOrPukLocked = 1,
        WrongOtpValue = 2,
        ReusedOtpValue = 3,
        OtpLocked = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("WrongOtpValue")] Otp = WrongOtpValue,
        [Code("OtpLocked")] OtpLock = OtpLocked,
        [Code("ReusedOtpValue")] OtpReplay = ReusedOtpValue,
        [Code("WrongPinOrPuk")] PinOrPuk = WrongPinOrPuk,
        [Code("PinOrPukLocked")] PinOrPukLock = PinOrPukLocked,
        [Code("WrongPinOrPuk")] WrongValue = WrongPinOrPuk,
        [Code("PinOrPukLocked")] Locked = PinOrPukLocked,
        [Code("WrongOtpValue")] CertificateInvalidated = WrongOtpValue,
        [Code("OtpLocked")] CertificateInvalidatedAndLocked = OtpLocked,
    }
}
