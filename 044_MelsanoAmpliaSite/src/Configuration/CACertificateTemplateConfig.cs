using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Site.Configuration
{
    /// <summary>
    /// Nullable flags leave the choice unset when missing from configuration, as opposed to an
    /// explicit false.
    /// </summary>
    public class CACertificateTemplateConfig
    {
        /// <summary>
        /// List of Certificate policies
        /// </summary>
        public List<CertificatePolicyModel> Policies { get; set; }

        /// <summary>
        /// Include/exclude SubjectKeyId
        /// </summary>
        public bool? IncludeSubjectKeyId { get; set; }

        /// <summary>
        /// Include/exclude AuthorityKeyId
        /// </summary>
        public bool? IncludeAuthorityKeyId { get; set; }

        /// <summary>
        /// Key usages. If present, the certificate will have a Key Usage X509 extension
        /// </summary>
        public List<KeyUsages> KeyUsages { get; set; }

        /// <summary>
        /// Extended key usages. If present, the certificate will have a Extended Key Usage X509 extension
        /// </summary>
        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }
    }
}
