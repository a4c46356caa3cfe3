/*
 * Extends the batch item result with a document's status before and after restoration, any removed
 * expiration date and its folder.
 */
using System;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentRestorationResultModel : BatchItemResultModel
    {
        public DocumentStatus? PreviousStatus { get; set; }
        public DocumentStatus? Status { get; set; }
        public DateTimeOffset? RemovedExpirationDate { get; set; }
        public string FolderName { get; set; }
        public bool OriginalFolderNotFound { get; set; }
    }
}
