using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in DALVANEX format.
    /// </summary>
    public class DalvanexCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Dalvanex;

        /// <summary>
        /// The name of certificate's subject.
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Nome { get; set; }

        /// <summary>
        /// CPF (Brazil) 
        /// </summary>
        [Required]
        public string Cpf { get; set; }

        /// <summary>
        /// See <see cref="DalvanexRoles"/>.
        /// </summary>
        [RequiredNonDefault]
        public DalvanexRoles Funcao { get; set; }

        /// <summary>
        /// Additional information about the notary public's office.
        /// </summary>
        [Required]
        public DalvanexCartorioInfo Cartorio { get; set; }
    }

    /// <summary>
    /// Notary office details required by DALVANEX parameters. Cns, Nome, and Oficial are required;
    /// Nome is capped at 100 characters. Endereco is optional here, but when present its own
    /// required fields are checked only if the validator recurses into nested objects.
    /// </summary>
    public class DalvanexCartorioInfo
    {
        /// <summary>
        /// Notary public's national registry code.
        /// </summary>
        [Required]
        public string Cns { get; set; }

        /// <summary>
        /// OPTIONAL: Office registration number.
        /// </summary>
        public string Numero { get; set; }

        /// <summary>
        /// Notary public's office name.
        /// </summary>
        [MaxLength(100)]
        [Required]
        public string Nome { get; set; }

        /// <summary>
        /// Notary public's legal official.
        /// </summary>
        [Required]
        public string Oficial { get; set; }

        /// <summary>
        /// Notary public's office address.
        /// </summary>
        public DalvanexEndereco Endereco { get; set; }

        /// <summary>
        /// Notary public's office phone number.
        /// </summary>
        public string Telefone { get; set; }

        /// <summary>
        /// Notary public's office site.
        /// </summary>
        public string Site { get; set; }

        /// <summary>
        /// Notary public's office e-mail address.
        /// </summary>
        public string Email { get; set; }
    }

    /// <summary>
    /// Office address for DALVANEX. Logradouro, Municipio and Estado are required. The Estado pattern
    /// anchors only its first and last alternatives, so values such as "SPX" or "XSP" are not
    /// rejected by it.
    /// </summary>
    public class DalvanexEndereco
    {
        /// <summary>
        /// Notary public's office street.
        /// </summary>
        [Required]
        public string Logradouro { get; set; }

        /// <summary>
        /// OPTIONAL: Notary public's office address number.
        /// </summary>
        public string Numero { get; set; }

        /// <summary>
        /// OPTIONAL: Notary public's office address complement.
        /// </summary>
        public string Complemento { get; set; }

        /// <summary>
        /// OPTIONAL: Notary public's office district.
        /// </summary>
        public string Distrito { get; set; }

        /// <summary>
        /// OPTIONAL: Notary public's office comarca (only for some regions)
        /// </summary>
        public string Comarca { get; set; }

        /// <summary>
        /// Notary public's office city.
        /// </summary>
        [Required]
        public string Municipio { get; set; }

        /// <summary>
        /// Notary public's office state acronym.
        /// Example: "SP"
        /// </summary>
        [Required]
        [RegularExpression(@"^AC|AL|AP|AM|BA|CE|DF|ES|GO|MA|MT|MS|MG|PA|PB|PR|PE|PI|RJ|RN|RS|RO|RR|SC|SP|SE|TO$")]
        public string Estado { get; set; }

        /// <summary>
        /// Postal code
        /// </summary>
        public string Cep { get; set; }
    }
}
