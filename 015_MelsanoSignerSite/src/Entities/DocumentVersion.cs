/*
 * Metadata for one stored file version of a document: version number, size, MIME type, MD5
 * checksum, filename and storage identifiers. The creation time is kept as DateTimeOffset and
 * stored as a UTC column.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
namespace Melsano.Signer.Site.Entities
{
    public class DocumentVersion
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        [Required]
        public long FileSize { get; set; }
        [Required, MaxLength(255)]
        public string MimeType { get; set; }

        /// <summary>
        /// A hexadecimal MD5 digest is 32 characters, which fits within the 40-character limit.
        /// </summary>
        [Required, MaxLength(40)]
        public string ChecksumMd5 { get; set; }

        [Required, MaxLength(200)]
        public string FileStorageId { get; set; }
        [Required, MaxLength(200)]
        public string Filename { get; set; }
        [MaxLength(200)]
        public string CMSStorageId { get; set; }

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }
        public DateTime CreationDateUtc { get { return CreationDate.UtcDateTime; } set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); } }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
    }
}
