/*
 * Issuing preparation failures valued 1 to 3, from AuthenticationFailed to WrongStatus.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PrepareCertificateIssuingFailures
    {
        AuthenticationFailed = 1,
        AlreadyIssued,
        WrongStatus
    }
}
