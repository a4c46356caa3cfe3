using System.Collections.Generic;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in Custom format.
    /// </summary>
    public class CustomCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Custom;

        /// <summary>
        /// The subject name to use when issuing the certificate
        /// </summary>
        public NameModel SubjectName { get; set; }

        /// <summary>
        /// The certificate's key usages.
        /// If null or empty, default X509 key usages apply (based on KeyUsageExtendedTypes of key) 
        /// </summary>
        public List<KeyUsages> KeyUsages { get; set; }

        /// <summary>
        /// The certificate's extended key usages.
        /// If null or empty, default X509 extended key usages apply (no extended key usages)
        /// </summary>
        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        /// <summary>
        /// The flag determines whether subject key identifier extension will be included in the issued certificate. 
        /// If null, then the template configuration is used.
        /// </summary>
        public bool? IncludeSubjectKeyId { get; set; }

        /// <summary>
        /// The flag determines whether Extended Key Usage extensions critical field will be set to TRUE when generating the certificate.
        /// If null, then the template configuration is used.
        /// </summary>
        public bool? ExtendedKeyUsageCritical { get; set; }
    }
}
