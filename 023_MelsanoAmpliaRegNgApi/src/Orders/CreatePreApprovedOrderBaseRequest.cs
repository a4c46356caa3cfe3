/*
 * Shared shape for pre-approved order requests, generic over the format-specific parameter type.
 * The constraint means Parameters always exposes a Format that decides the certificate format.
 * CertificateType, Contact and Parameters are required. Number and SaleNumber are capped at 50
 * characters, and the rest is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CreatePreApprovedOrderBaseRequest<TParams>
        where TParams : CreatePreApprovedOrderParameters {

        [MaxLength(50)]
        public string Number { get; set; }
        [MaxLength(50)]
        public string SaleNumber { get; set; }
        [Required]
        public CertificateTypeReference CertificateType { get; set; }
        public HolderTypeReference HolderType { get; set; }
        public PeriodModel Validity { get; set; }
        [Required]
        public Contact.ContactData Contact { get; set; }
        [Required]
        public TParams Parameters { get; set; }
        public bool NotifySubject { get; set; }
        public string Csr { get; set; }
        public string CsrFileName { get; set; }
        public Guid? CustomerAccountId { get; set; }
    }
}
