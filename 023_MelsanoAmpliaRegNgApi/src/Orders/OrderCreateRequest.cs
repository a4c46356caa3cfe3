/*
 * Generic order-creation request whose Parameters type, constrained to CreateOrderParameters,
 * fixes the certificate format through its Format override. CertificateType, Parameters and
 * Validity must be non-null, and IssueType must pass RequiredNonDefault. Everything else is
 * optional, including contact, address, payment type and video identification data. Number and
 * SaleNumber are capped at 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderCreateRequest<TParams> where TParams : CreateOrderParameters {
        [MaxLength(50)]
        public string Number { get; set; }
        public AuthorityReference RegistrationAuthority { get; set; }
        [Required]
        public CertificateTypeReference CertificateType { get; set; }
        [RequiredNonDefault]
        public IssueTypes IssueType { get; set; }
        public HolderTypeReference HolderType { get; set; }
        [Required]
        public TParams Parameters { get; set; }
        /// <summary>
        /// StartValidation is false whenever the body omits it.
        /// </summary>
        public bool StartValidation { get; set; }
        [Required]
        public PeriodModel Validity { get; set; }
        [MaxLength(50)]
        public string SaleNumber { get; set; }
        public PaymentTypes? PaymentType { get; set; }
        public Contact.ContactData Contact { get; set; }
        public Melsano.AmpliaRegNg.Api.Addresses.AddressRequest Address { get; set; }
        public string ExternalVideoConferenceUrl { get; set; }
        public OrderCreateVideoIdentificationRequest VideoIdentification { get; set; }
    }
}
