using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// An attachment created from an upload, with the upload's id (AttachmentService.CreateAsync).
/// </summary>
public class CreateAttachmentResultDto
{
    public Attachment Attachment { get; set; }

    public string UploadId { get; set; }
}
