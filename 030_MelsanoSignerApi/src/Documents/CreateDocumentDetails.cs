using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Settings for creating a document, shared by the create request. Expiration date handling
    /// comes from the base request type.
    /// </summary>
    public class CreateDocumentDetails : BaseDocumentExpirationDateRequest
    {
        /// <summary>
        /// Unique identifier of folder to create document
        /// </summary>
        public Guid? FolderId { get; set; }

        /// <summary>
        /// [DEPRECATED] Unique identifier of organization to create document
        /// </summary>
        [SwaggerExclude]
        public Guid? OrganizationId { get; set; }

        /// <summary>
        /// Document description
        /// </summary>
        [MaxLength(600)]
        public string Description { get; set; }

        /// <summary>
        /// Kept out of the generated API description but still bound from request JSON.
        /// </summary>
        [SwaggerExclude]
        public DocumentTypes? Type { get; set; }

        [SwaggerExclude]
        public DocumentAccessValidationType? AccessValidationType { get; set; }

        [SwaggerExclude]
        public NotaryTypes? NotaryType { get; set; }

        /// <summary>
        /// Document participants and required actions
        /// </summary>
        [Required]
        public List<FlowActionCreateModel> FlowActions { get; set; }

        /// <summary>
        /// Users to be notified when some action occurrs in this document
        /// </summary>
        public List<ObserverCreateModel> Observers { get; set; }

        /// <summary>
        /// Indicates whether to disable all notifications to document participants (true) or not (false)
        /// </summary>
        public bool DisablePendingActionNotifications { get; set; }

        /// <summary>
        /// Indicates whether to disable all notifications about the evolution of the process (true) or not (false)
        /// </summary>
        public bool DisableNotifications { get; set; }

        /// <summary>
        /// New folder name
        /// </summary>
        public string NewFolderName { get; set; }

        /// <summary>
        /// Indicates whether to create a CAdES (true) or PAdES (false) signature for the document
        /// </summary>
        public bool ForceCadesSignature { get; set; }

        /// <summary>
        /// E-mails to be notified when the document is signed or canceled
        /// </summary>
        [EmailAddressList]
        [SwaggerExclude]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }

        /// <summary>
        /// Email and locale of those to be notified when the document is signed or canceled
        /// </summary>
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }

        /// <summary>
        /// Data that will be merged to the document for archiving purposes
        /// </summary>
        public DocumentAdditionalInfoData AdditionalInfo { get; set; }

        /// <summary>
        /// Tags
        /// </summary>
        public List<DocumentTagData> Tags { get; set; }

        /// <summary>   
        /// Signature type
        /// </summary>
        public SignatureTypes SignatureType { get; set; }

        /// <summary>
        /// Identifier of security context
        /// </summary>
        public Guid? SecurityContextId { get; set; }

        /// <summary>
        /// Indicates whether the document will be signed with a timestamp
        /// </summary>
        public bool? TimestampEnabled { get; set; }

        /// <summary>
        /// Identifier of the template to use
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// Indicates whether to convert pdf doc to pdf/A format
        /// </summary>
        public bool ConvertToPdfA { get; set; }

        /// <summary>
        /// pdf/A format
        /// </summary>
        public PdfAProfile? PdfAProfile { get; set; }

        /// <summary>
        ///  Overrides regarding document validation
        /// </summary>
        public DocumentValidationOverrides Overrides { get; set; }

        /// <summary>
        /// Parameterless constructor used for deserialization.
        /// </summary>
        public CreateDocumentDetails() { }

        /// <summary>
        /// Builds a copy of d but takes the flow actions, observers and legacy e-mail list from the
        /// arguments, so callers can swap those per document. Only the members assigned below are
        /// carried over. All others, such as Tags, AdditionalInfo and TemplateId, stay at their
        /// defaults.
        /// </summary>
        public CreateDocumentDetails(CreateDocumentDetails d, List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails)
        {
            // Reference-type members are assigned by reference, so the copy shares
            // NotifiedEmailsData, Overrides and similar objects with d.
            FolderId = d.FolderId;
            OrganizationId = d.OrganizationId;
            Description = d.Description;
            Type = d.Type;
            AccessValidationType = d.AccessValidationType;
            NotaryType = d.NotaryType;
            FlowActions = flowActions;
            Observers = observers;
            DisablePendingActionNotifications = d.DisablePendingActionNotifications;
            DisableNotifications = d.DisableNotifications;
            NewFolderName = d.NewFolderName;
            ForceCadesSignature = d.ForceCadesSignature;
            NotifiedEmails = notifiedEmails;
            NotifiedEmailsData = d.NotifiedEmailsData;
            ExpirationDate = d.ExpirationDate;
            SignatureType = d.SignatureType;
            SecurityContextId = d.SecurityContextId;
            TimestampEnabled = d.TimestampEnabled;
            ConvertToPdfA = d.ConvertToPdfA;
            PdfAProfile = d.PdfAProfile;
            Overrides = d.Overrides;
        }

        /// <summary>
        /// Runs after Json.NET has populated the object. It keeps the obsolete NotifiedEmails list
        /// usable by readers that still rely on it.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // An explicitly sent, non-empty NotifiedEmails list wins and is left untouched.
            // Example: NotifiedEmails ["a@x"] with NotifiedEmailsData [b@x] stays ["a@x"].
            if (NotifiedEmails == null || NotifiedEmails.Count == 0)
            {
                // If NotifiedEmailsData is also absent, NotifiedEmails stays null or empty.
                if (NotifiedEmailsData != null)
                {
                    // Creates a new list with one entry per item, in the same order. Example:
                    // [{a@x, locale}, {b@x, locale}] becomes ["a@x", "b@x"].
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
                }
            }
        }

    }

    /// <summary>
    /// Extra data attached to a document. Fields and Metadata are free-form string maps whose keys
    /// are chosen by the caller.
    /// </summary>
    public class DocumentAdditionalInfoData
    {
        /// <summary>
        /// Health document additional information
        /// </summary>
        public HealthDocuments.HealthDocumentData HealthData { get; set; }

        /// <summary>
        /// Custom additional information entries
        /// </summary>
        public Dictionary<string, string> Fields { get; set; }

        /// <summary>
        /// Custom additional metadata entries
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }
    }
}
