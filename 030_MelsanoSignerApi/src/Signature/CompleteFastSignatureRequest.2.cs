/*
 * Request and response for completing a fast signature. The request extends
 * CompleteSignatureRequest with the uploaded file, a destination organization or folder, a title
 * and notified emails. The response adds DocumentId to the base result and can be built from an
 * existing CompleteSignatureResponse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Api.Signature {
    public class CompleteFastSignatureRequest : CompleteSignatureRequest {
        [Required]
        public FileUploadModel File { get; set; }
        public Guid? OrganizationId { get; set; }
        public Guid? FolderId { get; set; }
        public string NewFolderName { get; set; }

        [EmailAddressList]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Same fallback as in the remote fast request: when NotifiedEmails is null or empty, it is
        /// rebuilt from the Email of each NotifiedEmailsData entry. Every entry must be non-null
        /// because its Email is read.
        /// </summary>
        [OnDeserialized]

        internal void OnDeserializedMethod(StreamingContext context) {
            if (NotifiedEmails == null || NotifiedEmails.Count == 0) {
#pragma warning disable CS0612 // Type or member is obsolete
                if (NotifiedEmailsData != null)
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
#pragma warning restore CS0612 // Type or member is obsolete
            }
        }
    }

    public class CompleteFastSignatureResponse : CompleteSignatureResponse {
        public Guid? DocumentId { get; set; }

        public CompleteFastSignatureResponse() {
        }

        /// <summary>
        /// Copies only Success and ValidationResults from response, so CloudSignatureSession stays
        /// null. docId defaults to null, so new CompleteFastSignatureResponse(r) yields a null
        /// DocumentId.
        /// </summary>
        public CompleteFastSignatureResponse(CompleteSignatureResponse response, Guid? docId = default) {
            Success = response.Success;
            ValidationResults = response.ValidationResults;
            DocumentId = docId;
        }
    }
}
