/*
 * Signature image owned by one User, stored as a storage reference with its MIME type, plus flags
 * for middle text alignment and for showing signer information.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities {
    public class SignatureImage {
        public Guid Id { get; set; }

        [MaxLength(200)]
        public string? Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string ImageStorageId { get; set; } = null!;

        [Required]
        [MaxLength(255)]
        public string MimeType { get; set; } = null!;

        public bool AlignTextOnMiddle { get; set; }
        public bool ShowSignerInformation { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; } = null!;
    }
}
