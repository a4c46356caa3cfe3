/*
 * Single certificate-type failure value, set to 1 so that 0 stays unnamed.
 */
namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public enum CertificateTypeBaseFailures
    {
        ConflictingCertificateType = 1,
    }
}
