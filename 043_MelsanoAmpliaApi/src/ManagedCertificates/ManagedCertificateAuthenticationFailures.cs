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
        Otp = WrongOtpValue,
        OtpLock = OtpLocked,
        OtpReplay = ReusedOtpValue,
        PinOrPuk = WrongPinOrPuk,
        PinOrPukLock = PinOrPukLocked,
        WrongValue = WrongPinOrPuk,
        Locked = PinOrPukLocked,
        CertificateInvalidated = WrongOtpValue,
        CertificateInvalidatedAndLocked = OtpLocked,
    }
}
