/*
 * Full document view extending DocumentInfoModel with checksum, deletion flag, flow actions,
 * observers, files, attachments, permissions and pending actions. The constructor creates Pending,
 * so it is never null after construction. After JSON deserialization, the obsolete NotifiedEmails
 * list is filled from NotifiedEmailsData when it arrived null or empty.
 */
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
        /// Runs after deserialization and copies NotifiedEmailsData into the legacy list; for
        /// example, an absent NotifiedEmails and two data entries give two e-mails in the same
        /// order.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // An existing non-empty legacy list wins and is left untouched.
            if (NotifiedEmails == null || NotifiedEmails.Count == 0)
            {
                // An empty NotifiedEmailsData still yields an empty list, while null leaves
                // NotifiedEmails as it was.
                if (NotifiedEmailsData != null)
                {
                    NotifiedEmails = NotifiedEmailsData.ConvertAll(e => e.Email);
                }
            }
        }
    }

    // DocumentInfoModel, CreatorModel and DocumentPermissionsModel: see their own (fuller) files.
}
