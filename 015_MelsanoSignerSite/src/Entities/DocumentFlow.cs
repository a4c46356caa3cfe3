/*
 * Stores a named document flow for a subscription. Its data lives in external storage referenced
 * by DataJsonStorageId. Creation and update times are kept as DateTimeOffset in code but persisted
 * as UTC DateTime columns. The CreationDateUtc and UpdateDateUtc setters treat the incoming
 * DateTime as UTC whatever its Kind. Example: an UpdateDate of 10:00 +02:00 is saved as 08:00.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentFlow
    {
        public Guid Id { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        [Required, MaxLength(200)]
        public string DataJsonStorageId { get; set; }
        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier { get { return new SubscriptionSpecifier(SubscriptionId); } }
        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }
        public DateTime CreationDateUtc { get { return CreationDate.UtcDateTime; } set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); } }
        [NotMapped]
        public DateTimeOffset UpdateDate { get; set; }
        public DateTime UpdateDateUtc { get { return UpdateDate.UtcDateTime; } set { UpdateDate = new DateTimeOffset(value, TimeSpan.Zero); } }
        public Guid CreatedById { get; set; }
        public Agent CreatedBy { get; set; }
    }
}
