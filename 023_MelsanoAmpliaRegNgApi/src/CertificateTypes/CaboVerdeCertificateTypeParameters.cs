/*
 * Read-side Cabo Verde settings. The request counterpart calls the type field Type and caps the
 * denominator at 100 characters.
 */
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{

    public class CaboVerdeCertificateTypeParameters
    {
        public PkiCaboVerdeCertificateTypes CaboVerdeType { get; set; }

        public bool IsFaturaEletronica { get; set; }

        public string CustomTypeDenominator { get; set; }
    }
}
