using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in CIE format.
    /// </summary>
    public class CieCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Cie;

        /// <summary>
        /// The name of certificate's subject.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The CIE (Cadastro Instituicao Ensino) for the certificate.
        /// </summary>
        public string EEA { get; set; }

        /// <summary>
        /// The date of birth of the certificate's subject.  
        /// </summary>
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// The CPF of the certificate's subject.
        /// </summary>
        public string Cpf { get; set; }

        /// <summary>
        /// The registration number of the certificate's subject.
        /// </summary>
        [Required]
        public string RegistrationNumber { get; set; }

        /// <summary>
        /// The identification number of the certificate's subject.
        /// </summary>
        public string IDNumber { get; set; }

        /// <summary>
        /// The identification issuer of the certificate's subject.
        /// </summary>
        public string IDIssuer { get; set; }

        /// <summary>
        /// The identification issuer state of the certificate's subject.
        /// </summary>
        public string IDIssuerState { get; set; }

        /// <summary>
        /// Institution information of the certificate's subject.
        /// </summary>
        public CieInstitution Institution { get; set; }

        /// <summary>
        /// The academic degree of the certificate's subject.
        /// </summary>
        [Required]
        public string Degree { get; set; }

        /// <summary>
        /// The course of the certificate's subject.
        /// </summary>
        [Required]
        public string Course { get; set; }
    }

    /// <summary>
    /// Institution details for CIE certificates. Name, City and State are each required when
    /// present. On the certificate parameters the institution itself is optional; the template
    /// declares AllowCustomInstitution and a default Institution. BirthDate elsewhere uses
    /// DateTime, so offsets in incoming JSON may be converted to local time by Newtonsoft.Json.
    /// </summary>
    public class CieInstitution
    {
        /// <summary>
        /// The name of the institution.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The city of the institution.
        /// </summary>
        [Required]
        public string City { get; set; }

        /// <summary>
        /// The state of the institution.
        /// </summary>
        [Required]
        public string State { get; set; }
    }
}
