/*
 * CSR upload failures valued 1 to 3, with CertificateAlreadyIssued last.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum UploadCsrFailures
    {
        InvalidCsr = 1,
        BadKeySize,
        CertificateAlreadyIssued
    }
}
