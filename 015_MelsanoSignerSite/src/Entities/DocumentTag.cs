/*
 * A label and value attached to a document; FilterTags joins these rows and matches Value with
 * LIKE. The label is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentTag
    {
        public Guid Id { get; set; }
        [MaxLength(150)]
        public string Label { get; set; }
        [Required, MaxLength(500)]
        public string Value { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
    }
}
