/*
 * Failable result that can also name a conflicting certificate type.
 */
namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeBaseResponse : FailableResponse<CertificateTypeBaseFailures>
    {
        public string ConflictingCertificateTypeName { get; set; }
    }
}
