using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// The only failure is 1, so a default zero is not a failure.
    /// </summary>
    public enum ConfirmSmsAuthNumberChangeFailures
    {
        WrongCode = 1,
    }
}
