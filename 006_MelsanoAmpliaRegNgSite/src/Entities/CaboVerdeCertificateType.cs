/*
 * Describes a Cabo Verde certificate type and maps its enum to a two-letter column code, using
 * hand-written switches in both directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class CaboVerdeCertificateType : CertificateType
    {
        [NotMapped]
        public PkiCaboVerdeCertificateTypes CaboVerdeType { get; set; }

        [Required, MaxLength(2)]
        public string CaboVerdeTypeCode
        {
            // Only the four listed members have codes, and any other value throws
            // NotImplementedException when the code is read, for example when EF saves the entity.
            // Shop maps to "AD", and reading "AD" back sets Shop again.
            get => CaboVerdeType switch
            {
                PkiCaboVerdeCertificateTypes.Shop => "AD",
                PkiCaboVerdeCertificateTypes.ShopAt => "AI",
                PkiCaboVerdeCertificateTypes.Cashier => "SE",
                PkiCaboVerdeCertificateTypes.FeSoftware => "FE",
                _ => throw new NotImplementedException()
            };

            // Unknown codes, including null, throw NotImplementedException, so a row holding an
            // unlisted code fails to load.
            set => CaboVerdeType = value switch
            {
                "AD" => PkiCaboVerdeCertificateTypes.Shop,
                "AI" => PkiCaboVerdeCertificateTypes.ShopAt,
                "SE" => PkiCaboVerdeCertificateTypes.Cashier,
                "FE" => PkiCaboVerdeCertificateTypes.FeSoftware,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Indica se é um tipo de fatura eletrônica
        /// </summary>
        public bool IsFaturaEletronica { get; set; }

        /// <summary>
        /// Permite que o certificado tenha um tipo customizado
        /// Utilizado apenas quando CaboVerdeType for indefinido
        /// </summary>
        [MaxLength(100)]
        public string CustomTypeDenominator { get; set; }
        /// <summary>
        /// Every instance reports the IcpCaboVerde format, whatever its CaboVerdeType is.
        /// </summary>
        public override CertificateFormats Format => CertificateFormats.IcpCaboVerde;
    }
}
