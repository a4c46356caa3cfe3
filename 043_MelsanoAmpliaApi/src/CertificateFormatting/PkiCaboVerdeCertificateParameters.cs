using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in PKI Cabo Verde format.
    /// </summary>
    public class PkiCaboVerdeCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.PkiCaboVerde;

        /// <summary>
        /// The type of certificate to issue. If unspecified, it uses the default from the template.
        /// Available types depend on the CA options, but at least one type is always available. In any case, the client-side cannot tell what is available.
        /// </summary>
        public PkiCaboVerdeCertificateTypes? Type { get; set; }

        /// <summary>
        /// Whether the organization has registered an e-invoicing program (e-fatura)
        /// </summary>
        public bool? IsFaturaEletronica { get; set; }

        /// <summary>
        /// The name of the custom UOP when <see cref="Type"/> is <see cref="PkiCaboVerdeCertificateTypes.Custom"/>.
        /// </summary>
        public string CustomTypeDenominator { get; set; }

        /// <summary>
        /// The two-character code representing the subject's country of residence.
        /// </summary>
        [Required()]
        [CountryCode()]
        public string CountryCode { get; set; }

        /// <summary>
        /// The name of the organization of the subject. (OBRIGATÓRIO if <see cref="Type"/> is <see cref="PkiCaboVerdeCertificateTypes.SeloElectronico"/>)
        /// </summary>
        [MaxLength(100)]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.SeloElectronico)]
        public string Organization { get; set; }

        /// <summary>
        /// The name of the organization unit of the subject (Department).
        /// </summary>
        [MaxLength(100)]
        public string OrganizationalUnit { get; set; }

        /// <summary>
        /// The name of the city where the subject works.
        /// </summary>
        [MaxLength(100)]
        public string Locality { get; set; }

        /// <summary>
        /// The name of the state where the subject works.
        /// </summary>
        [MaxLength(100)]
        public string StateName { get; set; }

        /// <summary>
        /// The title of the subject (Job Title).
        /// </summary>
        [MaxLength(100)]
        public string Title { get; set; }

        /// <summary>
        /// The code of the country that issues the identification (OBRIGATÓRIO).
        /// </summary>
        [CountryCode()]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.AssinaturaDigital, PkiCaboVerdeCertificateTypes.SeloElectronico)]
        public string IdentificationCountryCode { get; set; }

        /// <summary>
        /// The NISS/SOCIAL/NIFA/NIP (OBRIGATÓRIO).
        /// </summary>
        [MaxLength(20)]
        [RegularExpression(@"^[A-Za-z0-9]*$")]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.AssinaturaDigital, PkiCaboVerdeCertificateTypes.SeloElectronico)]
        public string Identification { get; set; }

        /// <summary>
        /// The commercial name of the organization. If unset, it uses the <see cref="Organization"/> (OBRIGATÓRIO if <see cref="Type"/> is <see cref="PkiCaboVerdeCertificateTypes.SeloElectronico"/>).
        /// </summary>
        [MaxLength(100)]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.SeloElectronico)]
        public string OrganizationTradeName { get; set; }

        /// <summary>
        /// The NIF of the subject or the client (OBRIGATÓRIO).
        /// </summary>
        [MaxLength(20)]
        [RegularExpression(@"^\d*$")]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.AssinaturaDigital, PkiCaboVerdeCertificateTypes.AutenticacaoIndividual)]
        public string Nif { get; set; }

        /// <summary>
        /// The given names of the subject (OBRIGATÓRIO).
        /// </summary>
        [MaxLength(100)]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.AssinaturaDigital, PkiCaboVerdeCertificateTypes.AutenticacaoIndividual)]
        public string GivenNames { get; set; }

        /// <summary>
        /// Last name(s) of the subject (surnames of both parents) (OBRIGATÓRIO)
        /// </summary>
        [MaxLength(100)]
        [RequiredForPkiCaboVerdeTypes(PkiCaboVerdeCertificateTypes.AssinaturaDigital, PkiCaboVerdeCertificateTypes.AutenticacaoIndividual)]
        public string Surnames { get; set; }

        /// <summary>
        /// The email address of the subject.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string EmailAddress { get; set; }
    }
}
