/*
 * Failure codes for certificate-type operations, with two distinct values: 1 and 2.
 */
namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public enum CertificateTypeBaseFailures
    {
        ConflictingCertificateType = 1,
        // Members the site (006) uses.
        CodeUniqueConstraintViolation = 2,
    }
}
