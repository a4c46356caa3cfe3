/*
 * Reinstall failures: AuthenticationFailed is 1 and WrongStatus is 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PublicReinstallCertificateFailures
    {
        AuthenticationFailed = 1,
        WrongStatus
    }
}
