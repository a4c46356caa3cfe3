/*
 * Lists Cabo Verde PKI certificate types numbered 1 to 5, followed by aliases that share a
 * canonical member's value. Each alias's Code attribute names that canonical member.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    public enum PkiCaboVerdeCertificateTypes
    {
        AssinaturaDigital = 1,
        AutenticacaoIndividual = 2,
        SeloElectronico = 3,
        /// <summary>
        /// Marked obsolete, so any use gives a compiler warning that points to the replacement
        /// types.
        /// </summary>
        [Obsolete("Use SeloElectronico or AssinaturaDigital instead, with IsFaturaEletronica=true")]
        FaturaEletronica = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        SeloPublico = 5,
        [Code("AutenticacaoIndividual")] Auth = AutenticacaoIndividual,
        [Code("SeloElectronico")] Selo = SeloElectronico,
        [Code("AssinaturaDigital")] Singular = AssinaturaDigital,
        [Code("AssinaturaDigital")] Shop = AssinaturaDigital,
        [Code("AutenticacaoIndividual")] ShopAt = AutenticacaoIndividual,
        [Code("SeloElectronico")] Cashier = SeloElectronico,
        /// <summary>
        /// The literal 4 equals FaturaEletronica, so this alias and FaturaEletronicaPessoaFisica
        /// carry the obsolete type's value.
        /// </summary>
        [Code("FaturaEletronica")] FeSoftware = 4,
        [Code("AssinaturaDigital")] Assinatura = AssinaturaDigital,
        [Code("FaturaEletronica")] FaturaEletronicaPessoaFisica = 4,
        [Code("AssinaturaDigital")] CaboVerdeSingular = AssinaturaDigital,
        [Code("AutenticacaoIndividual")] CaboVerdeSingularCitizenCard = AutenticacaoIndividual,
        [Code("SeloElectronico")] CaboVerdeEmpresarial = SeloElectronico,
    }
}
