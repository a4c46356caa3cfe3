/*
 * Describes a signature image owned by one user: the stored image and its MIME type, both
 * required, an optional name, and two display flags for text alignment and for showing signer
 * information.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class SignatureImage
    {
        public Guid Id { set; get; }

        [MaxLength(200)]
        public string Name { set; get; }

        [Required]
        [MaxLength(200)]
        public string ImageStorageId { set; get; }

        [Required]
        [MaxLength(255)]
        public string MimeType { set; get; }

        public bool AlignTextOnMiddle { set; get; }        

        public bool ShowSignerInformation { set; get; }

        public Guid UserId { set; get; }
        public User User { set; get; }
    }
}
