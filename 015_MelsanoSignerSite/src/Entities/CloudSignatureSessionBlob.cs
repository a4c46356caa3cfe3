/*
 * Keeps two identifiers and an expiry; ExpiresAt is a DateTimeOffset persisted through
 * ExpiresAtUtc as a UTC DateTime with zero offset.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class CloudSignatureSessionBlob
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }

        [NotMapped]
        public DateTimeOffset ExpiresAt { get; set; }
        public DateTime ExpiresAtUtc
        {
            get => ExpiresAt.UtcDateTime;
            set => ExpiresAt = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
