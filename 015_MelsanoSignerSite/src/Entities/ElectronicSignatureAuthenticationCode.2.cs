/*
 * Entity holding a verification code sent to a user for an electronic signature, linked optionally
 * to a flow action or a signature batch, with send and attempt counters, contact details and an
 * expiry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class ElectronicSignatureAuthenticationCode
    {
        public Guid Id { get; set; }

        public User User { get; set; }

        public Guid UserId { get; set; }

        public FlowAction FlowAction { get; set; }
        public Guid? FlowActionId { get; set; }
        public ElectronicSignatureBatch? ElectronicSignatureBatch { get; set; }

        public Guid? ElectronicSignatureBatchId { get; set; }

        public string Code { get; set; }

        public int NumberOfMessagesSent { get; set; }

        public int NumberOfAttempts { get; set; }

        public string? PhoneNumber { get; set; }

        [MaxLength(200)]
        public string? EmailAddress { get; set; }

        [NotMapped]
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// The expiry is persisted as a UTC DateTime and reloaded with a zero offset.
        /// </summary>
        public DateTime ExpirationDateUtc
        {
            get => ExpirationDate.UtcDateTime;
            set => ExpirationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public RecipientType RecipientType { get; set; }

        /// <summary>
        /// Required column that stores RecipientType as an EnumEncoding code of at most five
        /// characters and decodes it on load.
        /// </summary>
        [Required]
        [MaxLength(5)]
        public string RecipientTypeCode
        {
            get => EnumEncoding.GetCode(RecipientType);
            set => RecipientType = EnumEncoding.GetValue<RecipientType>(value);
        }

    }
}
