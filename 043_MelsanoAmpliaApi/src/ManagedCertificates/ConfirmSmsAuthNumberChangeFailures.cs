using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// The only failure is 1, so a default zero is not a failure.
    /// </summary>
    public enum ConfirmSmsAuthNumberChangeFailures
    {
        WrongCode = 1,
        // Name used by the clients of other versions; it shares the value of the name it repeats.
        InvalidConfirmationCode = WrongCode,
    }
}
