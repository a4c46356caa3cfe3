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
    }
}
