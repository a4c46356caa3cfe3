namespace Melsano.Signer.Site.Classes;

/// <summary>
/// A stored file sent with a notification (an invoice's bank slip or Pix QR code), read from
/// blob storage when the e-mail is built; an embedded image is attached inline (written from its
/// callers in NotificationService).
/// </summary>
public class NotificationAttachment
{
    public BlobStorageFolders? Folder { get; set; }
    public string? StorageId { get; set; }
    public string? FileName { get; set; }
    public string? MimeType { get; set; }
    public bool EmbeddedImage { get; set; }
}
