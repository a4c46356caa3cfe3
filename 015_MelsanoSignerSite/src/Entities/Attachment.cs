using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// A file attached to a document, kept in the Attachments blob folder under FileStorageId.
/// </summary>
public class Attachment
{
    public Guid Id { get; set; }

    public Guid DocumentId { get; set; }
    public Document Document { get; set; } = null!;

    [MaxLength(250)]
    public string Name { get; set; } = null!;

    [MaxLength(250)]
    public string Filename { get; set; } = null!;

    [MaxLength(100)]
    public string MimeType { get; set; } = null!;

    public string FileStorageId { get; set; } = null!;

    public long FileSize { get; set; }

    public string? ChecksumMd5 { get; set; }

    public bool IsPrivate { get; set; }

    public bool IsDeleted { get; set; }

    public Guid CreatedById { get; set; }
    public Agent CreatedBy { get; set; } = null!;

    public DateTimeOffset CreationDate { get; set; }

    public DateTimeOffset? UpdateDate { get; set; }

    /// <summary>
    /// Version of the attachment's file; a new attachment is version 1.
    /// </summary>
    public int Version { get; set; }
}
