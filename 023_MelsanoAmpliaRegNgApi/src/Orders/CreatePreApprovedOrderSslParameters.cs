/*
 * SSL pre-approved parameters fix Format to GlobalSslCertificate. No field is required, and the
 * string fields only carry length caps, country-code checks or, for ZipCode, a pattern.
 * AlternativeDnsNames and BusinessCategory have no validation attributes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderSslParameters : CreatePreApprovedOrderParameters {
        public override CertificateFormats Format => CertificateFormats.GlobalSslCertificate;

        [MaxLength(20)]
        public string SerialNumber { get; set; }
        [CountryCode]
        public string CountryCode { get; set; }
        [MaxLength(200)]
        public string Organization { get; set; }
        [MaxLength(100)]
        public string OrganizationUnit { get; set; }
        /// <summary>
        /// Unlike SslOrderCreateParameters, PrimaryDnsName here is neither required nor checked by
        /// DnsName; it is only capped at 200 characters.
        /// </summary>
        [MaxLength(200)]
        public string PrimaryDnsName { get; set; }
        [MaxLength(200)]
        public string State { get; set; }
        [MaxLength(200)]
        public string Locality { get; set; }
        [MaxLength(200)]
        public string StreetAddress { get; set; }
        public List<string> AlternativeDnsNames { get; set; }
        public BusinessCategories? BusinessCategory { get; set; }
        /// <summary>
        /// ZipCode allows letters, digits, spaces and hyphens, up to 16 characters. For example,
        /// "1234-567" passes and "12_34" fails the pattern.
        /// </summary>
        [MaxLength(16)]
        [RegularExpression(@"^[A-Za-z0-9 -]*$")]
        public string ZipCode { get; set; }
        [CountryCode]
        public string EVCountryCode { get; set; }
    }
}
