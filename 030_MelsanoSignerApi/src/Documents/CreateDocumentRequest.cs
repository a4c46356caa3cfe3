using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Full create payload: the document settings plus the files. With IsEnvelope set, several
    /// files form one envelope named EnvelopeName.
    /// </summary>
    public class CreateDocumentRequest : CreateDocumentsDataModel, IBaseCreateEnvelopeRequest
    {
        /// <summary>
        /// Indicates whether the files were scanned for viruses (true) or not (false)
        /// </summary>
        [SwaggerExclude]
        public bool AreFilesScanned { get; set; }

        /// <summary>
        /// File(s) for document or envelope
        /// </summary>
        [Required]
        public List<FileUploadModel> Files { get; set; }

        /// <summary>
          /// Optional attachments to be signed
        /// </summary>
        public List<AttachmentUploadModel> Attachments { get; set; }

        /// <summary>
        /// Optional namespaces to be inserted in the document
        /// </summary>
        public List<XmlNamespaceModel> XmlNamespaces { get; set; }

        /// <summary>
        /// Indicates whether should create an envelope (using multiple files for signing)
        /// </summary>
        public bool IsEnvelope { get; set; }

        /// <summary>
        /// Name of the envelope
        /// </summary>
        public string EnvelopeName { get; set; }

        /// <summary>
        /// Template participants csv
        /// </summary>
        public UploadModel ParticipantsDataFile { get; set; }

        /// <summary>
        /// Template field values 
        /// </summary>
        public Dictionary<Guid, string> TemplateFieldValues { get; set; }
    }

    /// <summary>
    /// Outcome for one created document. Attachments lists results for the uploaded attachments.
    /// </summary>
    public class CreateDocumentResult
    {
        /// <summary>
        /// Identifier of the upload
        /// </summary>
        public string UploadId { get; set; }

        /// <summary>
        /// Identifier of the created document
        /// </summary>
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Identifier of the created attachments
        /// </summary>
        public List<CreateAttachmentResult> Attachments { get; set; }
        public List<string> MissingAnchors { get; set; }
    }

    /// <summary>
    /// Response to a create call. Results holds one entry per created document. EnvelopeFiles lists
    /// the files that make up an envelope.
    /// </summary>
    public class CreateDocumentsResponse
    {
        public List<CreateDocumentResult> Results { get; set; }

        /// <summary>
        /// Participants whose data was adjusted while the documents were created.
        /// </summary>
        public List<RectifiedParticipantModel> RectifiedParticipants { get; set; }

        public List<DocumentFileModel> EnvelopeFiles { get; set; }
    }
}
