/*
 * Record tying a document to a required state string and signature bytes, with its timestamp
 * persisted as a UTC column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class DocumentPendency
    {
        [Key]
        public int Id { get; set; }

        public Guid DocumentId { get; set; }

        public Document Document { get; set; }

        [Required]
        [MaxLength(4096)]
        public string State { get; set; }

        [Required]
        [MaxLength(512)]
        public byte[] Signature { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// This mapped column backs Date: reads give the UTC instant, and writes treat the value as
        /// offset zero, so a Local-kind value off UTC makes the constructor throw.
        /// </summary>
        public DateTime DateUtc
        {
            get => Date.UtcDateTime;
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
