/*
 * Entity for one stored file version of a document, recording size, MIME type, MD5 checksum,
 * storage and optional CMS identifiers, file name and a version number.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Melsano.Signer.Site.Entities
{

    public class DocumentVersion
    {
        public Guid Id { get; set; }

        public int Version { get; set; }




        [Required]
        public long FileSize { get; set; }




        [Required]
        [MaxLength(255)]
        public string MimeType { get; set; }




        [Required]
        [MaxLength(40)]
        public string ChecksumMd5 { get; set; }



        [Required]
        [MaxLength(200)]
        public string FileStorageId { get; set; }


        [Required]
        [MaxLength(200)]
        public string Filename { get; set; }


        [MaxLength(200)]
        public string? CMSStorageId { get; set; }


        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Saves CreationDate as its UTC instant and reads the column back with offset zero, so the
        /// original offset is not kept.
        /// </summary>
        public DateTime CreationDateUtc
        {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }



        public Guid DocumentId { get; set; }


        public Document Document { get; set; }

    }

}
