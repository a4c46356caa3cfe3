using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Adds the file to sign and where the resulting document is filed to the base completion
    /// request.
    /// </summary>
    public class CompleteFastSignatureRequest : CompleteSignatureRequest
    {
        /// <summary>
        /// The file to be signed.
        /// </summary>
        [Required]
        public FileUploadModel File { get; set; }
        /// <summary>
        /// The Id of the Organization where the Security Context, Folder or Document Type will be defined.
        /// </summary>
        public Guid? OrganizationId { get; set; }
        /// <summary>
        /// If a FolderId is not set, the document is automatically filed in the default folder of the SecurityContext.
        /// </summary>
        public Guid? FolderId { get; set; }
        /// <summary>
        /// If provided, this folder name is used for organizing the document.
        /// If the folder doesn't exist, a new one is created.
        /// If both FolderId and this property are provided, FolderId takes precedence.
        /// </summary>
        public string NewFolderName { get; set; }
        /// <summary>
        /// The e-mail addresses notified about the document.
        /// </summary>
        [EmailAddressList]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }

        /// <summary>
        /// More details about emails sent when doc is signed.
        /// </summary>
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }

        /// <summary>
        /// Optional nomenclature to the singing document. 
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Runs after JSON deserialization, so code that reads NotifiedEmails also sees addresses
        /// that were sent only in NotifiedEmailsData.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // A non-empty NotifiedEmails list always wins and is never merged with
            // NotifiedEmailsData.
            if (NotifiedEmails == null || NotifiedEmails.Count == 0)
            {
                if (NotifiedEmailsData != null)
                {
                    // Example: with NotifiedEmails omitted, two NotifiedEmailsData entries give a
                    // two-item NotifiedEmails list in the same order.
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
                }
            }
        }
    }
}
