/*
 * Names and describes a group of documents within a subscription; its Documents list holds the
 * link rows. The creation time is stored as a UTC column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentGroup
    {
        /// <summary>
        /// The column lengths of Name and Description, used by their MaxLength attributes below.
        /// </summary>
        public const int NameMaxLength = 200;
        public const int DescriptionMaxLength = 600;

        public Guid Id { get; set; }

        [MaxLength(NameMaxLength)]
        public string Name { get; set; }

        [MaxLength(DescriptionMaxLength)]
        public string Description { get; set; }

        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }
        /// <summary>
        /// The setter takes the column value as UTC with a zero offset; the getter converts any
        /// offset back to UTC.
        /// </summary>
        public DateTime CreationDateUtc { get { return CreationDate.UtcDateTime; } set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); } }

        public List<DocumentGroupDocument> Documents { get; set; }
    }
}
