using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in PKI Brazil format.
    /// </summary>
    public class PkiBrazilCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.PkiBrazil;

        /// <summary>
        /// The name of certificate's subject.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The certificate subject's email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The CNPJ of the company if subject is company representative.
        /// </summary>
        public string Cnpj { get; set; }
        
        /// <summary>
        /// The company name of the certificate's subject.
        /// It's read only and must be used just to show the company name on UI. 
        /// </summary>
        public string CompanyName { get; set; }
        
        /// <summary>
        /// The certificate subject's CPF
        /// </summary>
        [Required]
        public string Cpf { get; set; }

        /// <summary>
        /// The date of birth of the certificate's subject.
        /// </summary>
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// Certificate subject's lawyer's office state.
        /// </summary>
        public string OabUF { get; set; }

        /// <summary>
        /// Certificate subject's lawyer's office number.
        /// </summary>
        public string OabNumero { get; set; }

        /// <summary>
        /// Certificate subject's RG's issuer.
        /// </summary>
        public string RGEmissor { get; set; }

        /// <summary>
        /// Certificate subject's RG's issuer state code.
        /// </summary>
        public string RGEmissorUF { get; set; }

        /// <summary>
        /// Certificate subject's RG's number.
        /// </summary>
        public string RGNumero { get; set; }

        /// <summary>
        /// The certificate subject's organizational unit.
        /// </summary>
        public List<string> OrganizationalUnits { get; set; }

        /// <summary>
        /// The organization on behalf of which the subject provides services of public notaries.
        /// Example: "1º Tabelionato de Notas de São Paulo / Cartorio 1º Notas"
        /// </summary>
        public string Organization { get; set; }
        
        /// <summary>
        /// The two-character country code of the subject's country.
        /// Example: "BR"
        /// </summary>
        public string Country { get; set; }
        
        /// <summary>
        /// The certificate subject's phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Whether to enable appending the identifier to the common name. If unspecified, defers to the default from the template.
        /// </summary>
        public bool? AppendIdentifierToCommonName { get; set; }

        /// <summary>
        /// Whether to normalize the common name in the certificate. If unspecified, defers to the default from the template.
        /// </summary>
        public bool? NormalizeCommonName { get; set; }

        /// <summary>
        /// The certificate subject's locality.
        /// </summary>
        public string Locality { get; set; }

        /// <summary>
        /// The certificate subject's state or province name.
        /// </summary>
        public string StateName { get; set; }

        /// <summary>
        /// The NIS number of the certificate's subject.
        /// This field is for government employees and can only be issued for PF certificates.
        /// Format must be a sequence of 0-11 numberic digits.
        /// </summary>
        [RegularExpression(@"^\d{0,11}$")]
        public string Nis { get; set; }

        /// <summary>
        /// The CEI number of the certificate's subject.
        /// This field is issued by Caixa or INSS for companies.
        /// This field can only be issued for PF/PJ certificates.
        /// Format must be a sequence of 0-12 numeric digits.
        /// </summary>
        [RegularExpression(@"^\d{0,12}$")]
        public string Cei { get; set; }
    }
}
