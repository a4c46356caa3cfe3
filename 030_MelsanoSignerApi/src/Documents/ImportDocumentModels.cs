using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Documents brought, already signed, from another instance (e.g. by a notary).
    /// </summary>
    public class ImportDocumentBatchRequest
    {
        [Required]
        public List<ImportDocumentRequest> DocumentsImportList { get; set; }
    }

    /// <summary>
    /// One imported document: the create request plus its signed file, the original dates and
    /// the flow actions with their signature data.
    /// </summary>
    public class ImportDocumentRequest : CreateDocumentRequest
    {
        public new List<FlowActionImportModel> FlowActions { get; set; }

        [Required]
        public FileUploadModel SignedDocument { get; set; }

        public string SourceDocumentId { get; set; }

        public bool MaintainDocumentId { get; set; }

        public DateTimeOffset? CreationDate { get; set; }

        public DateTimeOffset UpdateDate { get; set; }

        public ParticipantUserModel CreatedBy { get; set; }

        public List<EnvelopeFileImportModel> EnvelopeFiles { get; set; }
    }

    /// <summary>
    /// One part of an imported envelope.
    /// </summary>
    public class EnvelopeFileImportModel : FileUploadModel
    {
        public DateTimeOffset CreationDate { get; set; }

        public bool IsSigned { get; set; }

        public int? NumberPages { get; set; }

        public int? StartPage { get; set; }
    }

    public class ImportDocumentBatchResponse
    {
        public List<DocumentImportResultModel> Documents { get; set; }

        public List<DocumentImportFailureResultModel> DocumentsNotImported { get; set; }
    }

    /// <summary>
    /// A document created by an import, with the id it had at its source.
    /// </summary>
    public class DocumentImportResultModel
    {
        public string SourceDocumentId { get; set; }

        public string Name { get; set; }

        public Guid DocumentId { get; set; }

        public string UploadId { get; set; }

        public DocumentImportResultModel()
        {
        }

        public DocumentImportResultModel(string sourceDocumentId, string name, CreateDocumentResult result)
        {
            SourceDocumentId = sourceDocumentId;
            Name = name;
            DocumentId = result.DocumentId;
            UploadId = result.UploadId;
        }
    }

    /// <summary>
    /// A document of the batch that could not be imported, and why.
    /// </summary>
    public class DocumentImportFailureResultModel
    {
        public string SourceDocumentId { get; set; }

        public string Name { get; set; }

        public string Error { get; set; }
    }
}
