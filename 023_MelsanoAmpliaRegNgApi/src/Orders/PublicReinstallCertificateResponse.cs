/*
 * Result of a public certificate reinstall, with PublicReinstallCertificateFailures. It returns
 * the certificate bytes, key media type, private key id, holder and authority names, a nullable
 * validity window and the subject authentication result.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicReinstallCertificateResponse: FailableResponse<PublicReinstallCertificateFailures>
    {
        public byte[] CertificateContent { get; set; }
        public KeyMediaTypes KeyMediaType { get; set; }
        public string PrivateKeyId { get; set; }
        public string HolderName { get; set; }
        public string AuthorityName { get; set; }
        public DateTimeOffset? CertificateValidityStart { get; set; }
        public DateTimeOffset? CertificateValidityEnd { get; set; }
        public SubjectAuthenticationResult AuthenticationResult { get; set; }
    }
}
