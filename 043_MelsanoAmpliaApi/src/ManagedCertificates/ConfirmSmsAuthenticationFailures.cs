using Melsano.DataAnnotations;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Numbering starts at 1, so zero is not a failure.
    /// </summary>
    public enum ConfirmSmsAuthenticationFailures
    {
        WrongCode = 1,
        SmsLocked = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("SmsLocked")] Locked = SmsLocked,
        [Code("WrongCode")] InvalidCode = WrongCode,
    }
}
