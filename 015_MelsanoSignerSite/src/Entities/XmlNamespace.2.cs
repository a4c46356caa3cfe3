/*
 * Links one document to a stored item by StorageId, which is required and at most 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities
{
    public class XmlNamespace
    {
        public Guid Id { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        [Required]
        [MaxLength(200)]
        public string StorageId { get; set; }
    }
}
