using System.Collections.Generic;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// PKI Brazil's template parameters.
    /// </summary>
    public class PkiBrazilTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.PkiBrazil;

        /// <summary>
        /// The template's default country for the certificate subject's address.
        /// </summary>
        public string Country { get; set; }
        
        /// <summary>
        /// Whether to allow a custom country for the certificate subject's address.
        /// </summary>
        public bool AllowCustomCountry { get; set; }
        
        /// <summary>
        /// The template's default organization for the certifiate subject.
        /// </summary>
        public string Organization { get; set; }
        
        /// <summary>
        /// Whether to allow a custom organization for the certifiate subject.
        /// </summary>
        public bool AllowCustomOrganization { get; set; }
        
        /// <summary>
        /// The template's default organizational units for the certifiate subject.
        /// </summary>
        public List<string> OrganizationalUnits { get; set; }
        
        /// <summary>
        /// Whether to allow custom organizational units for the certifiate subject.
        /// </summary>
        public bool AllowCustomOrganizationalUnits { get; set; }
        
        /// <summary>
        /// Whether to enable appending the identifier to the common name.
        /// </summary>
        public bool AppendIdentifierToCommonName { get; set; }

        /// <summary>
        /// Whether to normalize the common name in the certificate
        /// </summary>
        public bool NormalizeCommonName { get; set; }
    }
}
