/*
 * Reasons a public certificate reinstall can fail, numbered 1 to 4.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PublicReinstallCertificateFailures
    {
        AuthenticationFailed = 1,
        WrongStatus = 2,
        // Members the site (006) uses.
        InvalidAuthenticationInfo = 3,
        OrderInvalidOrNotFound = 4,
    }
}
