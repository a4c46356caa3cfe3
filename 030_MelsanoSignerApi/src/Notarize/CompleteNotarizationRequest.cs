/*
 * Request body holding a signer document id, a file upload id and one NotarizationResult per
 * field, each with success, optional date and description.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Notarize
{
    public class CompleteNotarizationRequest
    {
        public Guid SignerDocumentId { get; set; }
        public Guid FileUploadId { get; set; }
        public List<NotarizationResult> Notarizations { get; set; }
    }

    public class NotarizationResult
    {
        public string FieldName { get; set; }
        public bool Success { get; set; }
        public DateTimeOffset? NotarizationDate { get; set; }
        public string Description { get; set; }
    }
}
