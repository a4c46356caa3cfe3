namespace Melsano.Amplia.Api.Certificates
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a certificate with all its info. Also contains a JSON with all supported properties supported for ICP Brazil and SSL
    /// </summary>
    public class CertificateModel : CertificateSummary
    {
        /// <summary>
        /// The certificate's subject name.
        /// </summary>
        public NameModel SubjectName { get; set; }

        /// <summary>
        /// The certificate's content.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Email address on e-mail address field
        /// </summary>
        public string EmailAddress { get; set; }
        
        /// <summary>
        /// The certificate's issuer name.
        /// </summary>
        public NameModel IssuerName { get; set; }

        /// <summary>
        /// The Date from which the certificate is valid.
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// The Date until which the certificate is valid.
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }
        
        /// <summary>
        /// A group of fields with info related to PkiBrazil certificates.
        /// </summary>
        public PkiBrazilCertificateFieldsModel PkiBrazil { get; set; }
   
        /// <summary>
        /// List of URIs contained in the CRL distribution point extension.
        /// </summary>
        public List<string> CrlDistributionPoints { get; set; }

        /// <summary>
        /// List of URIs contained in the Online Certificate Status Protocol (OCSP) extension.
        /// </summary>
        public List<string> OcspUris { get; set; }

        /// <summary>
        /// Flag that indicates whether the current subscriber already signed or not the certificate agreement. Can be used as option to reject the subscriber
        /// when its certificate is presented for authentication to allow another chance for the subscriber to sign the agreement
        /// </summary>
        public bool HasSignedAgreement { get; set; }
    }
}
