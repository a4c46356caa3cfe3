/*
 * Cabo Verde settings submitted with a certificate type request. Unlike the Brazil and Paraguay
 * blocks, its type carries no non-default requirement.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeCaboVerdeParametersData
    {
        public PkiCaboVerdeCertificateTypes Type { get; set; }

        public bool IsFaturaEletronica { get; set; }

        [MaxLength(100)]
        public string CustomTypeDenominator { get; set; }
    }
}
