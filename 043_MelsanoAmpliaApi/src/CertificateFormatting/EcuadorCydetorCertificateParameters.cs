using System;
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in Ecuador CYDETOR format.
    /// </summary>
    public class EcuadorCydetorCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.EcuadorCydetor;

        /// <summary>
        /// The type of the certificate (required).
        /// </summary>
        [RequiredNonDefault]
        public EcuadorCydetorCertificateTypes Type { get; set; }

        /// <summary>
        /// The certificate subject's identifier (required).
        /// </summary>
        [Required]
        public string Identifier { get; set; }

        /// <summary>
        /// The certificate subject's given name(s) (required).
        /// </summary>
        [Required]
        public string GivenNames { get; set; }

        /// <summary>
        /// The certificate subject's family name (required).
        /// </summary>
        [Required]
        public string FamilyName1 { get; set; }

        /// <summary>
        /// The certificate subject's second family name.
        /// </summary>
        public string FamilyName2 { get; set; }

        /// <summary>
        /// The certificate subject's e-mail address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The certificate subject's street address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The certificate subject's phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The certificate subject's city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The certificate subject's country.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The company's Registro único del contribuyente (Mandatory for Certificado de Uso interno)
        /// </summary>
        public string Ruc { get; set; }

        /// <summary>
        /// The company's Registro único de proveedores (Mandatory for Certificado Institucional)
        /// </summary>
        public string Rup { get; set; }

        /// <summary>
        /// Legal name of company 
        /// </summary>
        public string CompanyName { get; set; }
    }
}
