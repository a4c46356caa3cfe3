/*
 * Request shapes for a remote fast signature. The base class carries optional organization,
 * folder, title, time-zone and notification inputs, and RemoteFastSignatureRequest adds the
 * required file.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.Signer.Api.Signature {
    public class RemoteFastSignatureRequest : BaseRemoteFastSignatureRequest {
        [Required]
        public SignatureFileModel File { get; set; }
    }

    public class BaseRemoteFastSignatureRequest {
        public Guid? OrganizationId { get; set; }
        public Guid? FolderId { get; set; }
        public string NewFolderName { get; set; }
        public int? UserTimeZoneOffset { get; set; }

        [EmailAddressList]
        [Obsolete("Use NotifiedEmailsData")]
        public List<string> NotifiedEmails { get; set; }
        public List<NotifiedEmailData> NotifiedEmailsData { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Runs after the serializer has set every property, so both lists are final. Example: with
        /// NotifiedEmails absent and two NotifiedEmailsData entries, NotifiedEmails ends up holding
        /// those two Email values. A non-empty NotifiedEmails is kept even if NotifiedEmailsData
        /// differs, and each data entry must be non-null because its Email is read.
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
}
