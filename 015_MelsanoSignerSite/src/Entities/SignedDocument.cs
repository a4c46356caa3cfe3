/*
 * Records the stored CMS signature of a document, with its date kept in a UTC column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class SignedDocument
    {
        public Guid Id { set; get; }

        [MaxLength(200)]
        public string CMSStorageId { set; get; }

        [NotMapped]
        public DateTimeOffset Date { set; get; }
        public DateTime DateUtc
        {
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
            get => Date.UtcDateTime;
        }

        /// <summary>
        /// Marked as a row version, so Entity Framework checks it on update and rejects a save when
        /// the row changed after it was read.
        /// </summary>
        [Timestamp]
        public byte[] Timestamp { get; set; }

        public Document Document { set; get; }
    }
}
