/*
 * Initials image kept only as a required storage reference and its required MIME type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities;

public class SignatureInitialsImage
{
    public Guid Id { get; set; }

    [Required]
    [MaxLength(200)]
    public string ImageStorageId { get; set; } = null!;

    [Required]
    [MaxLength(255)]
    public string MimeType { get; set; } = null!;
}
