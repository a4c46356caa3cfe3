/*
 * Request bodies that start a notarization for named signature fields of an uploaded file, and
 * later complete it. Completion carries one result per field, each with a success flag, an
 * optional date and a description.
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

    public class StartNotarizationRequest
    {
        public Guid FileUploadId { get; set; }

        public Guid SignerDocumentId { get; set; }

        public string OwnerSubject { get; set; }

        public List<string> SignatureFieldNames { get; set; }
    }
}
