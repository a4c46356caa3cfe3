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
        OtpLocked = 4
    }
}
