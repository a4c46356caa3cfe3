using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// PKI Cabo Verde's template parameters.
    /// </summary>
    public class PkiCaboVerdeTemplateParameters : TemplateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.PkiCaboVerde;

        /// <summary>
        /// The default certificate type.
        /// </summary>
        [RequiredNonDefault]
        public PkiCaboVerdeCertificateTypes Type { get; set; }

        /// <summary>
        /// Whether the organization has registered an e-invoicing program  
        /// </summary>
        public bool IsFaturaEletronica { get; set; }

        /// <summary>
        /// The name of the custom UOP when <see cref="Type"/> is <see cref="PkiCaboVerdeCertificateTypes.Custom"/>.
        /// </summary>
        public string CustomTypeDenominator { get; set; }
    }
}
