/*
 * Points to a stored initials image and its MIME type, both required; the class holds no owner
 * key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class SignatureInitialsImage
    {
        public Guid Id { set; get; }

        [Required]
        [MaxLength(200)]
        public string ImageStorageId { set; get; }

        [Required]
        [MaxLength(255)]
        public string MimeType { set; get; }
    }
}
