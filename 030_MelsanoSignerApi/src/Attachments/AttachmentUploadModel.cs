using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Attachments
{
    /// <summary>
    /// An uploaded file to attach: upload id, file name, content type and display name.
    /// </summary>
    public class AttachmentUploadModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string DisplayName { get; set; }
        public bool IsPrivate { get; set; }
    }
}
