/*
 * Paginated search filter for orders in which every filter is optional. Nullable properties can
 * stay null, the IssuedOnly and StartConfirmation flags default to false, and ValidityOption
 * defaults to its enum default. Only a few strings carry validation: number, holder email, holder
 * identifier, organization identifier and sale number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.Spa.Api;


namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderListParameters: PaginatedSearchParams
    {
        public OrderStatus? Status { get; set; }
        [MaxLength(50)]
        public string Number { get; set; }
        [MaxLength(200)]
        public string HolderEmail { get; set; }
        public string HolderName { get; set; }
        /// <summary>
        /// HolderIdentifier must consist wholly of digits or letters, ñ and Ñ included, up to 20
        /// characters. For example, "AÑ123" passes and "12.345" fails.
        /// </summary>
        [MaxLength(20)]
        [RegularExpression(@"^[0-9a-zA-ZñÑ]*$")]
        public string HolderIdentifier { get; set; }
        public bool IssuedOnly { get; set; }
        public OrderValidityOptions ValidityOption { get; set; }
        /// <summary>
        /// Issue dates and, further down, creation dates each come as an optional min and max
        /// bound.
        /// </summary>
        public DateTimeOffset? MinIssueDate { get; set; }
        public DateTimeOffset? MaxIssueDate { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationTitle { get; set; }
        public Guid? CertificateTypeId { get; set; }
        public Guid? CustomerAccountId { get; set; }
        /// <summary>
        /// OrganizationIdentifier is capped at 20 characters and must also pass the
        /// FlavourOrganizationIdentifier check.
        /// </summary>
        [MaxLength(20)]
        [FlavourOrganizationIdentifier]
        public string OrganizationIdentifier { get; set; }
        [MaxLength(50)]
        public string SaleNumber { get; set; }
        public bool StartConfirmation { get; set; }
        public DateTimeOffset? MinCreationDate { get; set; }
        public DateTimeOffset? MaxCreationDate { get; set; }
    }
}
