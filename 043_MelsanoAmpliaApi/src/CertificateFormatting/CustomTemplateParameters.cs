using System.Collections.Generic;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Custom's template parameters.
    /// </summary>
    public class CustomTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Custom;

        /// <summary>
        /// The template's default key usages. Null means X509 defaults.
        /// </summary>
        public List<KeyUsages> KeyUsages { get; set; }

        /// <summary>
        /// Whether to allow custom key usages.
        /// </summary>
        public bool AllowCustomKeyUsages { get; set; }

        /// <summary>
        /// The template's default extended key usages. Null means X509 defaults.
        /// </summary>
        public List<ExtendedKeyUsages> ExtendedKeyUsages { get; set; }

        /// <summary>
        /// Whether to allow custom extended key usages.
        /// </summary>
        public bool AllowCustomExtendedKeyUsages { get; set; }

        /// <summary>
        /// The name type strategy to use when issuing the certificate
        /// </summary>
        public NameTypeStrategies TypeStrategy { get; set; }

        /// <summary>
        /// The flag determines whether subject key identifier extension will be included in generated certificates from this template. 
        /// If null, then X509 defaults apply. 
        /// </summary>
        public bool? IncludeSubjectKeyId { get; set; }

        /// <summary>
        ///The flag determines whether Extended Key Usage extensions critical field will be set to TRUE when generating the certificate.
        ///If null, then X509 defaults apply (false).
        /// </summary>
        public bool? ExtendedKeyUsageCritical { get; set; }
    }
}
