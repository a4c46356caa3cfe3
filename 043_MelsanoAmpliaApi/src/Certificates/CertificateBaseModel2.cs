namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Represents a certificate with all its info.
    /// </summary>
    public class CertificateBaseModel2 : CertificateSummary2
    {
        /// <summary>
        /// Information from the certificate (like subject name, issuer name, etc).
        /// </summary>
        public CertificateInfo2 Info { get; set; }

        /// <summary>
        /// The certificate's content (DER bytes) if it is stored by Amplia.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Whether the subscriber has signed the certificate agreement.
        /// </summary>
        public bool HasSignedAgreement { get; set; }
    }
}
