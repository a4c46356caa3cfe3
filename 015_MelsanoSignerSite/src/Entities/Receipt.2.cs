/*
 * Stores one receipt for an Invoice: its status, pending action, flow status, type and gateway as
 * short text codes, plus gateway keys, service codes, storage references and dates. Each enum sits
 * in a [NotMapped] property and is persisted through a paired string property that converts with
 * EnumEncoding on every get and set. Loading a code therefore fills the enum, and saving reads the
 * code back from it. Dates follow the same split: a [NotMapped] DateTimeOffset backed by a mapped
 * UTC DateTime.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities {
    public class Receipt {
        public Guid Id { get; set; }

        [NotMapped] public ReceiptStatus ReceiptStatus { get; set; }

        [Required]
        [MaxLength(10)]
        public string ReceiptStatusCode {
            // The code is computed from the enum on each read, so the enum is the only stored
            // state, and assigning the code overwrites ReceiptStatus.
            get => EnumEncoding.GetCode(ReceiptStatus);
            set => ReceiptStatus = EnumEncoding.GetValue<ReceiptStatus>(value);
        }

        [NotMapped] public ReceiptPendingActionTypes? PendingAction { get; set; }
        [MaxLength(10)]
        public string? PendingActionCode{
            get {
                // Null maps to a null code in both directions, so a null column clears
                // PendingAction instead of reaching GetValue.
                if (PendingAction == null) return null;
                return EnumEncoding.GetCode(PendingAction.Value);
            }
            set {
                if (value != null) PendingAction = EnumEncoding.GetValue<ReceiptPendingActionTypes>(value);
                else PendingAction = null;
            }
        }

        [NotMapped] public FlowReceiptStatus? FlowStatus { get; set; }
        [MaxLength(11)]
        public string? FlowStatusCode {
            get {
                if (FlowStatus == null) return null;
                return EnumEncoding.GetCode(FlowStatus.Value);
            }
            set {
                if (value != null) FlowStatus = EnumEncoding.GetValue<FlowReceiptStatus>(value);
                else FlowStatus = null;
            }
        }

        [NotMapped] public ReceiptTypes Type { get; set; }

        [Required]
        [MaxLength(4)]
        public string TypeCode { get => EnumEncoding.GetCode(Type); set => Type = EnumEncoding.GetValue<ReceiptTypes>(value); }

        [NotMapped] public ReceiptGatewayTypes ReceiptGateway { get; set; }

        [Required]
        [MaxLength(10)]
        public string ReceiptGatewayCode {
            get => EnumEncoding.GetCode(ReceiptGateway);
            set => ReceiptGateway = EnumEncoding.GetValue<ReceiptGatewayTypes>(value);
        }

        [MaxLength(300)] public string? FlowMessage { get; set; }


        [Required]
        [MaxLength(64)]
        public string GatewayReceiptKey { get; set; } = null!;

        [Required]
        [MaxLength(64)]
        public string GatewayCompanyKey { get; set; } = null!;

        [Required]
        [MaxLength(100)]
        public string CityServiceCode { get; set; } = null!;

        [MaxLength(100)]
        public string? CityCnae { get; set; }

        [MaxLength(200)]
        public string? PdfStorageId { get; set; }

        [MaxLength(200)]
        public string? XmlStorageId { get; set; }


        [NotMapped] public DateTimeOffset? FetchDate { get; set; }

        public DateTime? FetchDateUtc {
            // The getter yields UtcDateTime, and the setter pins the value to offset zero; for
            // example, 14:30 read from the column becomes 14:30+00:00. A DateTime of Kind Local
            // makes the DateTimeOffset constructor throw unless the machine's offset is zero.
            get => FetchDate?.UtcDateTime;
            set => FetchDate = value is not null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped] public DateTimeOffset CreationDate { get; set; }

        public DateTime CreationDateUtc {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped] public DateTimeOffset UpdateDate { get; set; }

        public DateTime UpdateDateUtc {
            get => UpdateDate.UtcDateTime;
            set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped] public DateTimeOffset? IssueDate { get; set; }

        public DateTime? IssueDateUtc {
            get => IssueDate?.UtcDateTime;
            set => IssueDate = value is not null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped] public DateTimeOffset? CancelDate { get; set; }

        public DateTime? CancelDateUtc {
            get => CancelDate?.UtcDateTime;
            set => CancelDate = value is not null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        /// <summary>
        /// InvoiceId is the foreign key behind Invoice, which is initialised with null! so the
        /// compiler sees it as non-nullable, yet it stays null until it is loaded or assigned.
        /// </summary>
        public int InvoiceId { get; set; }
        public Invoice Invoice { get; set; } = null!;
    }
}
