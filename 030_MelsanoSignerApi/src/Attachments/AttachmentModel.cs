/*
 * Carries an attachment's Guid, name, file name, MIME type, size as a long, privacy flag and
 * creator. It also holds a creation date and a nullable update date.
 */
using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Api.Attachments
{
    /// <summary>
    /// A file attached to a document.
    /// </summary>
    public class AttachmentModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Filename { get; set; }
        public string MimeType { get; set; }
        public long FileSize { get; set; }
        public bool IsPrivate { get; set; }
        public CreatorModel CreatedBy { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset? UpdateDate { get; set; }
    }
}
