using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.SecurityContexts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Full document details, including flow, observers, files and permissions.
    /// </summary>
    public class DocumentModel : DocumentInfoModel
    {
        public string ChecksumMd5 { get; set; }

        public bool IsDeleted { get; set; }

        public List<FlowActionModel> FlowActions { get; set; }

        public List<ObserverModel> Observers { get; set; }

        [SwaggerExclude]
        public int? NumberOfExtraPagesToNotarize { get; set; }

        [SwaggerExclude]
        public List<DocumentFileModel> Files { get; set; }

        public List<AttachmentModel> Attachments { get; set; }

        public DocumentPermissionsModel Permissions { get; set; }

        [SwaggerExclude]
        public PendingActionModel Pending { get; set; }

        /// <summary>
        /// Pending always starts non-null.
        /// </summary>
        public DocumentModel() : base()
        {
            Pending = new PendingActionModel();
        }

        /// <summary>
        /// E-mails to be notified when the document is signed or canceled
        /// </summary>
        [SwaggerExclude]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }

        /// <summary>
        /// Email and locale of those to be notified when the document is signed or canceled
        /// </summary>
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }

        public bool HideDownloadOptionForPendingDocuments { get; set; }

        /// <summary>
        /// Same rule as on create: when NotifiedEmails is null or empty and NotifiedEmailsData is
        /// present, NotifiedEmails is rebuilt from the addresses in NotifiedEmailsData.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (NotifiedEmails == null || NotifiedEmails.Count == 0)
            {
                if (NotifiedEmailsData != null)
                {
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
                }
            }
        }
    }

    /// <summary>
    /// Basic document information shared by the detailed model.
    /// </summary>
    public class DocumentInfoModel
    {
        public Guid Id { get; set; }

        [SwaggerExclude]
        public string QRCode { get; set; }

        public string Name { get; set; }

        public string Key { get; set; }

        public string Filename { get; set; }

        public long FileSize { get; set; }

        public string MimeType { get; set; }

        public bool HasSignature { get; set; }

        public DocumentStatus Status { get; set; }

        public bool IsConcluded { get; set; }

        public FolderInfoModel Folder { get; set; }

        public OrganizationInfoModel Organization { get; set; }

        [SwaggerExclude]
        public bool IsOwner { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public DateTimeOffset UpdateDate { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }

        /// <summary>
        /// Expiration date sent as text without the time part, alongside ExpirationDate.
        /// </summary>
        public string ExpirationDateWithoutTime { get; set; }

        public CreatorModel CreatedBy { get; set; }

        [SwaggerExclude]
        public DocumentTypes? Type { get; set; }

        public string Description { get; set; }

        [SwaggerExclude]
        public NotaryTypes? NotaryType { get; set; }

        [SwaggerExclude]
        public bool HasExternalFlow { get; set; }

        public bool ForceCadesSignature { get; set; }

        public bool IsScanned { get; set; }

        /// <summary>
        /// Indicates whether the file uploaded is envelope for multiple files
        /// </summary>
        public bool IsEnvelope { get; set; }

        public Spa.Api.Agents.AgentModel StatusUpdatedBy { get; set; }

        public string StatusUpdateReason { get; set; }

        /// <summary>
        /// List of document tags
        /// </summary>
        public List<DocumentTagModel> Tags { get; set; }

        /// <summary>
        /// Signature type
        /// </summary>
        public SignatureTypes SignatureType { get; set; }

        /// <summary>
        /// Security context
        /// </summary>
        public SecurityContextSimpleModel SecurityContext { get; set; }

        /// <summary>
        /// Indicates whether or not the document will be signed with a timestamp
        /// </summary>
        public bool? TimestampEnabled { get; set; }

        public DocumentAccessValidationType? AccessValidationType { get; set; }
    }

    /// <summary>
    /// Id and display name of the document creator.
    /// </summary>
    public class CreatorModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// What the current user may do on this document. Each flag is computed for the current user.
    /// </summary>
    public class DocumentPermissionsModel
    {
        /// <summary>
        /// Indicates whether or not the current user can move a document to another folder
        /// </summary>
        public bool Move { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can edit the flow
        /// </summary>
        public bool EditFlow { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can view the document before the external flow is completed.
        /// </summary>
        [SwaggerExclude]
        public bool ViewSignedDocumentWithExternalFlowBeforeCompleted { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can submit the external flow files.
        /// </summary>
        [SwaggerExclude]
        public bool SubmitExternalFlowFiles { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can submit new document version.
        /// </summary>
        [SwaggerExclude]
        public bool UpdateDocumentVersion { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can add attachments.
        /// </summary>
        [SwaggerExclude]
        public bool CreateAttachments { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can delete attachments.
        /// </summary>
        [SwaggerExclude]
        public bool DeleteAttachments { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can view private attachments.
        /// </summary>
        [SwaggerExclude]
        public bool ViewPrivateAttachments { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can edit attachments.
        /// </summary>
        [SwaggerExclude]
        public bool EditAttachments { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can create meeting.
        /// </summary>
        [SwaggerExclude]
        public bool CreateMeeting { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can cancel the meeting.
        /// </summary>
        [SwaggerExclude]
        public bool DeleteMeeting { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can refuse document.
        /// </summary>
        [SwaggerExclude]
        public bool Refuse { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can edit document information.
        /// </summary>
        [SwaggerExclude]
        public bool EditInformation { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can cancel the document.
        /// </summary>
        [SwaggerExclude]
        public bool Cancel { get; set; }

        /// <summary>
        /// Indicates whether or not the current user can edit document participant information.
        /// </summary>
        [SwaggerExclude]
        public bool EditParticipantInformation { get; set; }
    }
}
