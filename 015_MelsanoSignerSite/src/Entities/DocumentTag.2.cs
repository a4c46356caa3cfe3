/*
 * Entity for a free-form tag on a document: an optional label and a required value, which
 * DocumentFilter.FilterTags matches with a LIKE pattern.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentTag
    {

        public Guid Id { get; set; }

        [MaxLength(150)]
        public string? Label { get; set; }

        [Required]
        [MaxLength(500)]
        public string Value { get; set; }

        public Guid DocumentId { get; set; }

        public Document Document { get; set; }
    }

}
