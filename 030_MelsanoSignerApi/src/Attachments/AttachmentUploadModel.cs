using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Attachments
{
    /// <summary>
    /// An uploaded file to attach (upload id, file name, content type and display name, as any uploaded file), and whether it is private.
    /// </summary>
    public class AttachmentUploadModel : FileUploadModel
    {
        public bool IsPrivate { get; set; }
    }
}
