/*
 * Cabo Verde pre-approved parameters fix Format to CaboVerdePfCertificate. CountryCode is the only
 * required field; all other fields are optional, with length caps and pattern checks.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class CreatePreApprovedOrderCaboVerdeParameters : CreatePreApprovedOrderParameters
    {
        public override CertificateFormats Format => CertificateFormats.CaboVerdePfCertificate;
        
        /// <summary>
        /// Nif accepts digits only, 4 to 20 long once present; a null value skips all three checks.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression(@"^[0-9]*$")]
        public string Nif { get; set; }
        [MaxLength(100)]
        public string GivenNames { get; set; }
        [MaxLength(100)]
        public string Surnames { get; set; }
        [MaxLength(200)]
        public string OrganizationTradeName { get; set; }
        /// <summary>
        /// Identification accepts letters and digits, 4 to 20 long. For example, "AB12" passes,
        /// "AB1" fails MinLength and "AB-12" fails the pattern.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression(@"^[0-9a-zA-Z]*$")]
        public string Identification { get; set; }
        [CountryCode]
        public string IdentificationCountryCode { get; set; }
        [MaxLength(100)]
        public string Title { get; set; }
        [MaxLength(100)]
        public string OrganizationUnit { get; set; }
        [MaxLength(200)]
        public string Organization { get; set; }
        /// <summary>
        /// CountryCode must be present and also pass the CountryCode check, while
        /// IdentificationCountryCode above is optional.
        /// </summary>
        [Required]
        [CountryCode]
        public string CountryCode { get; set; }
        [MaxLength(100)]
        public string State { get; set; }
        [MaxLength(100)]
        public string Locality { get; set; }
    }
}
