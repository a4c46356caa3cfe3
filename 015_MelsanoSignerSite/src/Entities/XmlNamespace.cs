using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// Ties a document to an XML namespace node held in document map storage.
    /// </summary>
    public class XmlNamespace
    {
        public Guid Id { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        /// <summary>
        /// Identifier of this XML node in the document map storage
        /// </summary>
        [Required, MaxLength(200)]
        public string StorageId { get; set; }
    }
}
