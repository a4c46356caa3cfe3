using System;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Stores basic information about a document
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// The document id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The id of the last signature to be applied to this document
        /// </summary>
        public Guid LastSignatureId { get; set; }

        /// <summary>
        /// The subscription to which this document belongs to
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Timestamp of the creation time
        /// </summary>
        public DateTime DateCreatedUtc { get; set; }
    }
}
