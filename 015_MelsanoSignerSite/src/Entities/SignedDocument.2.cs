/*
 * Signed output of one Document: an optional CMS storage reference and a signing date saved as
 * UTC.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities {
    public class SignedDocument {
        public Guid Id { get; set; }

        [MaxLength(200)]
        public string? CMSStorageId { get; set; }

        [NotMapped] public DateTimeOffset Date { get; set; }

        public DateTime DateUtc {
            get => Date.UtcDateTime;
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// [Timestamp] makes this a row-version concurrency token, so saving a row changed since it
        /// was loaded fails rather than overwriting.
        /// </summary>
        [Timestamp]
        public byte[]? Timestamp { get; set; }

        public Document Document { get; set; } = null!;

    }
}
