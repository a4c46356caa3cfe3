using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// The identity of a both existing and non-existing document in TELRETO.
    /// </summary>
    public struct DocumentIdentity
    {
        /// <summary>
        /// The ID of the subscription in which the document resides -- empty if non existing and non contextable.
        /// </summary>
        public Guid SubscriptionId { get; }

        /// <summary>
        /// The ID of the document -- empty if non existing and non contextable.
        /// </summary>
        public Guid DocumentId { get; }

        /// <summary>
        /// The key of the document - only possible for non existing ones.
        /// </summary>
        public string DocumentKey { get; }

        /// <summary>
        /// The key of the document. Set only for non-existing documents.
        /// </summary>
        public Guid? DocumentKeyId { get; }

        /// <summary>
        /// Indicates if the document is virtual (does not exist)
        /// </summary>
        public bool DocumentKeyExists => DocumentKeyId is not null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentIdentity"/> struct.
        /// </summary>        
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="documentKey">The document-key.</param>
        /// <param name="documentKeyId">The document-key identifier.</param>
        public DocumentIdentity(Guid subscriptionId, Guid documentId, string documentKey, Guid? documentKeyId)
        {
            // Every field is set as given, with no validation. The caller must keep the documented
            // combinations, such as a key only for documents that do not exist. DocumentKeyExists
            // depends only on documentKeyId being non-null.
            SubscriptionId = subscriptionId;
            DocumentId = documentId;
            DocumentKey = documentKey;
            DocumentKeyId = documentKeyId;
        }
    }
}
