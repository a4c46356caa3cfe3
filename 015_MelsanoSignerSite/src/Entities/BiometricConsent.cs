/*
 * Defines a persisted consent record with length-limited identifiers, a text hash, an enum source
 * kept as a short code, request metadata and three timestamps. Every enum or DateTimeOffset
 * property is NotMapped and paired with a mapped property whose getter and setter convert to and
 * from it, with no separate backing field, so both views hold one value.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class BiometricConsent
    {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(11)]
        public string Cpf { get; set; }

        [Required]
        [MaxLength(100)]
        public string UseCaseId { get; set; }

        [MaxLength(14)]
        public string? AnuenteCnpj { get; set; }

        [MaxLength(100)]
        public string? ConsentId { get; set; }

        [Required]
        [MaxLength(64)]
        public string TextHash { get; set; }

        /// <summary>
        /// Enumerated consent source. Persisted via <see cref="SourceTypeCode"/>
        /// (3-letter code); this property is NotMapped and ignored by EF Core.
        /// Pattern mirrors <see cref="Creditcard.Brand"/> / <see cref="Creditcard.BrandCode"/>.
        /// </summary>
        [NotMapped]
        public BiometricConsentSourceTypes SourceType { get; set; }

        /// <summary>
        /// 3-letter code of <see cref="SourceType"/>.
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string SourceTypeCode
        {
            // Computed from SourceType on each read, so the stored code follows any later change
            // to the enum.
            get => EnumEncoding.GetCode(SourceType);
            // Assigning a code, as when the row is read back, replaces SourceType with the decoded
            // value.
            set => SourceType = EnumEncoding.GetValue<BiometricConsentSourceTypes>(value);
        }

        public Guid SourceId { get; set; }

        [MaxLength(45)]
        public string? IpAddress { get; set; }

        [MaxLength(512)]
        public string? UserAgent { get; set; }

        public Guid? AgentId { get; set; }

        public bool IsDeleted { get; set; }

        // ===============================================================
        // Datetime properties
        // ===============================================================

        [NotMapped]
        public DateTimeOffset RequestedAt { get; set; }

        public DateTime RequestedAtUtc
        {
            // Stores the UTC instant, so 10:00 at offset +03:00 is kept as 07:00.
            get => RequestedAt.UtcDateTime;
            // The incoming DateTime is taken as UTC with a zero offset, and DateTimeOffset throws
            // for a Kind Local value unless the local offset is zero. AnsweredAt and ExpiresAt
            // repeat this pairing.
            set => RequestedAt = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset AnsweredAt { get; set; }

        public DateTime AnsweredAtUtc
        {
            get => AnsweredAt.UtcDateTime;
            set => AnsweredAt = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset ExpiresAt { get; set; }

        public DateTime ExpiresAtUtc
        {
            get => ExpiresAt.UtcDateTime;
            set => ExpiresAt = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
