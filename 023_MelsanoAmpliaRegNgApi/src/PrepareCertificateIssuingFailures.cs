namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// This enum has no Code attributes, so only the numbers identify its members.
    /// </summary>
    public enum PrepareCertificateIssuingFailures
    {
        AuthenticationFailed = 1,
        AlreadyIssued = 2,
        WrongStatus = 3,
        PresentialValidationRequired = 4
    }
}
