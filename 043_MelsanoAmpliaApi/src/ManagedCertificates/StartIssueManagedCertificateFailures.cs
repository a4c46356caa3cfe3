using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Numbering starts at 1, so zero is not a failure.
    /// </summary>
    public enum StartIssueManagedCertificateFailures
    {
        WrongNumberOrSecret = 1,
        OrderLocked = 2,
        AlreadyIssued = 3,
        UnacceptableOrder = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        CertificateIsAlreadyPersonalized = 5,
        ExpiredKey = 6,
        InternalError = 7,
        NotPermitted = 8,
        WrongOrExpiredKey = 9,
        WrongPassword = 10,
        AdditionalSecretNeeded = 11,
        OrderCanceled = 12,
        [Code("WrongNumberOrSecret")] WrongSecret = WrongNumberOrSecret,
        [Code("WrongNumberOrSecret")] BadIssueSecret = WrongNumberOrSecret,
        [Code("OrderLocked")] OrderIsNotAvailable = OrderLocked,
        [Code("AlreadyIssued")] CertificateAlreadyIssued = AlreadyIssued,
    }
}
