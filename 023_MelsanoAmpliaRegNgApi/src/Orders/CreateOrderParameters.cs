/*
 * Parameter types for creating an order, with one subclass per certificate format. Each subclass
 * fixes Format through a getter-only override, so the certificate format follows from which
 * concrete parameter type the request carries. OrderCreateRequest is constrained to this abstract
 * base. The validation attributes on each subclass decide which holder data that format demands.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;


namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// Format has no setter, so a request body cannot set it; the concrete subclass alone supplies
    /// it.
    /// </summary>
    public abstract class CreateOrderParameters {
        public abstract CertificateFormats Format { get; }
    }

    public class BrazilOrderCreateParameters : CreateOrderParameters {
        public override CertificateFormats Format => CertificateFormats.BrazilianIcpPFCertificate;
        [Required]
        [MaxLength(11)]
        [Cpf]
        public string Cpf { get; set; }
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }
        [Required]
        [BirthDate]
        public string BirthDate { get; set; }
        [Cnpj]
        public string Cnpj { get; set; }
        [MaxLength(200)]
        public string OrganizationName { get; set; }
        public bool? HolderHasCnh { get; set; }
    }
    public class ParaguayOrderCreateParameters : CreateOrderParameters {
        public override CertificateFormats Format => CertificateFormats.BrazilianPfParaguayStandard;
        /// <summary>
        /// RegularExpressionAttribute accepts only a match covering the whole value, so "ABÑ123"
        /// passes and "AB-12" fails. This pattern allows ñ and Ñ, which
        /// CreatePreApprovedOrderParaguayParameters does not. An empty value skips the pattern, but
        /// [Required] still rejects it.
        /// </summary>
        [Required]
        [MaxLength(20)]
        [RegularExpression(@"[0-9a-zA-ZñÑ]*")]
        public string HolderIdentification { get; set; }
        [RequiredNonDefault]
        public ParaguayDocumentTypes HolderIdentificationType { get; set; }
    }

    public class CaboVerdeOrderCreateParameters : CreateOrderParameters {
        public override CertificateFormats Format => CertificateFormats.CaboVerdePfCertificate;

        /// <summary>
        /// Nif is not required, so null skips these checks. A non-null value must be 4 to 20
        /// digits: "1234" passes, "123" fails MinLength and "12a4" fails the pattern.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression(@"^[0-9]*$")]
        public string Nif { get; set; }

        /// <summary>
        /// Identification takes letters and digits only, 4 to 20 long: "AB12" passes and "AB-12"
        /// fails the pattern.
        /// </summary>
        [MinLength(4)]
        [MaxLength(20)]
        [RegularExpression(@"^[0-9a-zA-Z]*$")]
        public string Identification { get; set; }

        [CountryCode]
        public string IdentificationCountryCode { get; set; }
    }

    /// <summary>
    /// The only format here whose sole required field is a DNS name, which must also pass the
    /// DnsName check.
    /// </summary>
    public class SslOrderCreateParameters : CreateOrderParameters {
        public override CertificateFormats Format => CertificateFormats.GlobalSslCertificate;
        [Required]
        [MaxLength(200)]
        [DnsName]
        public string PrimaryDnsName { get; set; }
    }
}
