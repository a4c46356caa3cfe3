using System;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// Summary of the signing certificate shown in signed terms-of-use details. ValidityStart and
    /// ValidityEnd bound the certificate's validity, not the signature date.
    /// </summary>
    public class SignedTermsOfUseCertificateModel
    {
        /// <summary>
        /// Certificate Subject name.
        /// </summary>
        public string SubjectName { get; set; }

        /// <summary>
        /// Certificate Issuer name.
        /// </summary>
        public string IssuerName { get; set; }
        /// <summary>
        /// Certificate start validity date.
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// Certificate end validity date.
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }
        /// <summary>
        /// Indicates whether the certificate is an ICP-Brasil certificate.
        /// </summary>
        public bool IsIcpBrazilCertificate { get; set; }
    }
}
