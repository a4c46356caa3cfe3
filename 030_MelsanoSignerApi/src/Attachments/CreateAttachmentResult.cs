using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Attachments
{
    /// <summary>
    /// The attachment created from an upload.
    /// </summary>
    public class CreateAttachmentResult
    {
        public string UploadId { get; set; }
        public Guid AttachmentId { get; set; }
    }
}
