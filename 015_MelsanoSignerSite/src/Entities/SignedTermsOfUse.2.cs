/*
 * Records that a User signed a given TermsOfUseVersion, pointing to the stored signed copy and,
 * optionally, to stored evidences with their SHA-256 value. The creation date round-trips through
 * a UTC column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities {
    public class SignedTermsOfUse {
        public Guid Id { get; set; }

        [Required]
        public string StorageId { get; set; } = null!;

        public Guid UserId { get; set; }
        public User User { get; set; } = null!;

        public int TermsOfUseVersionId { get; set; }
        public TermsOfUseVersion TermsOfUseVersion { get; set; } = null!;

        [NotMapped] public DateTimeOffset CreationDate { get; set; }

        public DateTime CreationDateUtc {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        public bool IsElectronic { get; set; }
        public string? EvidencesStorageId { get; set; }

        [MaxLength(44)]
        public string? EvidencesSha256 { get; set; }
    }
}
