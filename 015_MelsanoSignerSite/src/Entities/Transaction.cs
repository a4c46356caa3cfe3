/*
 * Records one billable transaction on an invoice. Its type and optional entity type are persisted
 * as short codes through EnumEncoding, and its date is persisted as UTC.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class Transaction
    {
        public int Id { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get => Date.UtcDateTime;
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public TransactionTypes Type { get; set; }

        [Required]
        [MaxLength(6)]
        public string TypeCode
        {
            get => EnumEncoding.GetCode(Type);
            set => Type = EnumEncoding.GetValue<TransactionTypes>(value);
        }

        public Guid? DocumentId { get; set; }
        public Document Document { get; set; }

        public Guid? EntityId { get; set; }

        [NotMapped]
        public EntityTypes? EntityType { get; set; }

        [MaxLength(3)]
        public string EntityTypeCode
        {
            // A null EntityType stores a null code, and a null code reads back as null.
            get => EntityType != null ? EnumEncoding.GetCode(EntityType.Value) : null;
            set => EntityType = value != null ? EnumEncoding.GetValue<EntityTypes>(value) : null;
        }

        /// <summary>
        /// Non-nullable, so every transaction carries an invoice id even when DocumentId and
        /// EntityId are null.
        /// </summary>
        public int InvoiceId { get; set; }
        public Invoice Invoice { get; set; }
    }
}
