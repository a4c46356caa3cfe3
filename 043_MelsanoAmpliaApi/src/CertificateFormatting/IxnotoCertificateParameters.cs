using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Individual certificate parameters in Ixnoto format.
    /// </summary>
    [AtLeastOneProperty("CedulaDeIdentidad", "Passport")]
    public class IxnotoCertificateParameters : CertificateParameters
    {
        /// <inheritdoc />
        public override CertificateFormats Format => CertificateFormats.Ixnoto;

        /// <summary>
        /// The type of the certificate (required).
        /// </summary>
        [RequiredNonDefault]
        public IxnotoCertificateTypes Type { get; set; }
        
        /// <summary>
        /// The name of certificate's subject (required).
        /// </summary>
        [Required]
        public string Name { get; set; }
        
        /// <summary>
        /// The certificate subject's cedula.
        /// </summary>
        public string CedulaDeIdentidad { get; set; }

        /// <summary>
        /// The certificate subject's passport.
        /// </summary>
        public string Passport { get; set; }

        /// <summary>
        /// The certificate subject's email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The certificate subject's phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The certificate subject's country.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The company's RUT (Mandatory for Ixnoto RepLegal Organization).
        /// </summary>
        public string Ruc { get; set; }

        /// <summary>
        /// The company's Registro único de proveedores (Mandatory for Ixnoto Organization)
        /// </summary>
        public string Rup { get; set; }

        /// <summary>
        /// Legal name of company 
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// The certificate subject's organizational unit.
        /// </summary>
        public List<string> OrganizationalUnits { get; set; }
        
        /// <summary>
        /// The organization registered on the device (Mandatory for Ixnoto Organization).
        /// Example: "SERVICIO DE IMPOSTOS"
        /// </summary>
        public string Organization { get; set; }
    }
}
