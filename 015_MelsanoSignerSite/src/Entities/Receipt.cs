/*
 * Holds a receipt issued through a receipt gateway for one invoice, as a database entity. Each
 * NotMapped enum or DateTimeOffset property is the in-memory view of a persisted column. String
 * codes are turned into enum values and back through EnumEncoding, and UTC DateTime columns into
 * offset dates and back. Code therefore works with the typed properties while the database stores
 * only the code and UTC forms. The gateway's keys and the storage ids of the PDF and XML sit
 * beside the status, the flow status and the pending action.
 */
using Melsano.Spa.Engine;
using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class Receipt
    {
        public Guid Id { set; get; }

        [NotMapped]
        public ReceiptStatus ReceiptStatus { set; get; }

        [Required]
        [MaxLength(10)]
        public string ReceiptStatusCode
        {
            set => ReceiptStatus = EnumEncoding.GetValue<ReceiptStatus>(value);
            get => EnumEncoding.GetCode(ReceiptStatus);
        }

        [NotMapped]
        public ReceiptPendingActionTypes? PendingAction { set; get; }

        [MaxLength(10)]
        public string PendingActionCode
        {
            // A null column gives a null PendingAction, and a null PendingAction writes null, so
            // EnumEncoding only sees a present code or value.
            set => PendingAction = value == null ? null : EnumEncoding.GetValue<ReceiptPendingActionTypes>(value);
            get => PendingAction == null ? null : EnumEncoding.GetCode(PendingAction.Value);
        }

        [NotMapped]
        public FlowReceiptStatus? FlowStatus { set; get; }

        [MaxLength(11)]
        public string FlowStatusCode
        {
            // Nullable in the same way as PendingActionCode, with room for codes of up to 11
            // characters.
            set => FlowStatus = value == null ? null : EnumEncoding.GetValue<FlowReceiptStatus>(value);
            get => FlowStatus == null ? null : EnumEncoding.GetCode(FlowStatus.Value);
        }

        [NotMapped]
        public ReceiptTypes Type { set; get; }

        [Required]
        [MaxLength(4)]
        public string TypeCode
        {
            set => Type = EnumEncoding.GetValue<ReceiptTypes>(value);
            get => EnumEncoding.GetCode(Type);
        }

        [NotMapped]
        public ReceiptGatewayTypes ReceiptGateway { set; get; }

        [Required]
        [MaxLength(10)]
        public string ReceiptGatewayCode
        {
            set => ReceiptGateway = EnumEncoding.GetValue<ReceiptGatewayTypes>(value);
            get => EnumEncoding.GetCode(ReceiptGateway);
        }

        [MaxLength(300)]
        public string FlowMessage { set; get; }

        /// <summary>
        /// This key, GatewayCompanyKey and CityServiceCode are all required and so map to non-null
        /// columns, unlike CityCnae and the storage ids.
        /// </summary>
        [Required]
        [MaxLength(64)]
        public string GatewayReceiptKey { set; get; }

        [Required]
        [MaxLength(64)]
        public string GatewayCompanyKey { set; get; }

        [Required]
        [MaxLength(100)]
        public string CityServiceCode { set; get; }

        [MaxLength(100)]
        public string CityCnae { get; set; }

        [MaxLength(200)]
        public string PdfStorageId { set; get; }

        [MaxLength(200)]
        public string XmlStorageId { set; get; }

        [NotMapped]
        public DateTimeOffset? FetchDate { get; set; }

        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime? FetchDateUtc
        {
            // A null column leaves FetchDate null; otherwise the stored DateTime is read as UTC
            // with offset zero. IssueDateUtc and CancelDateUtc behave the same way.
            set => FetchDate = value != null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
            get => FetchDate?.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset CreationDate { set; get; }

        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime CreationDateUtc
        {
            // CreationDate and UpdateDate are not nullable, so an unset value is written as
            // DateTime.MinValue rather than null.
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => CreationDate.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset UpdateDate { set; get; }

        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime UpdateDateUtc
        {
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => UpdateDate.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset? IssueDate { get; set; }

        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime? IssueDateUtc
        {
            set => IssueDate = value != null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
            get => IssueDate?.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset? CancelDate { set; get; }

        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime? CancelDateUtc
        {
            set => CancelDate = value != null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
            get => CancelDate?.UtcDateTime;
        }

        /// <summary>
        /// Required link to the owning invoice; Invoice is its navigation property.
        /// </summary>
        public int InvoiceId { get; set; }

        public Invoice Invoice { get; set; }
    }
}
