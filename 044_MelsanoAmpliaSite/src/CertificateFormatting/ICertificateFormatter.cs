using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;

namespace Melsano.Amplia.Site.CertificateFormatting
{
    /// <summary>
    /// One implementation per certificate format. It validates orders and templates and writes the
    /// format-specific fields into public-key and attribute certificate generators.
    /// </summary>
    public interface ICertificateFormatter
    {
        /// <summary>
        /// Gets the list of supported certificate kinds
        /// </summary>
        List<CertificateKinds> GetSupportedKinds();

        /// <summary>
        /// Compares two templates
        /// </summary>
        List<EntityChange> CompareTemplates(TemplateParameters currentParameters, TemplateParameters newParameters);

        /// <summary>
        /// Gets a default template
        /// </summary>
        TemplateParameters GetDefaultTemplate();

        /// <summary>
        /// Gets a sample order parameters for validation
        /// </summary>
        CertificateParameters GetSampleOrderParameters();

        /// <summary>
        /// Gets a subset of the <see cref="CertificateParameters"/> based on the <see cref="Certificate"/>
        /// </summary>
        void FillFromCertificate(CertificateParameters certParams, Pki.PKCertificate certificate);

        /// <summary>
        /// Validates the order
        /// </summary>
        CertificateParameters ValidateOrder(CertificateParameters certParams, TemplateParameters templateParams);
        
        /// <summary>
        /// Validates a template
        /// </summary>
        void ValidateTemplate(TemplateParameters templateParams);

        /// <summary>
        /// Gets a <see cref="CertificateCommonParameters"/> consolidating data from <see cref="CertificateParameters"/> and <see cref="TemplateParameters"/>
        /// </summary>
        CertificateCommonParameters GetCommonParametersAsync(CertificateParameters certParams,
            TemplateParameters templateParams);

        /// <summary>
        /// Formats a PKCertificate
        /// </summary>
        void FormatPKCertificate(PKCertificateGenerator certGen, CertificateParameters certParams,
            TemplateParameters templateParams, KeyMedia? keyMedia);

        /// <summary>
        /// Formats an AttributeCertificate
        /// </summary>
        void FormatAttributeCertificate(AttributeCertificateGenerator certGen, CertificateParameters certParams,
            TemplateParameters templateParams, PKCertificate issuer);

        /// <summary>
        /// Decodes a certificate
        /// </summary>
        CertificateParameters DecodeCertificate(Pki.Certificate certificate);
    }
}
