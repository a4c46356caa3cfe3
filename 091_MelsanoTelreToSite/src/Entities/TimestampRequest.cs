#nullable disable

using Melsano.Pki;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// A timestamp request received on a tier, with the calls made to its providers (columns as the
    /// Postgres model snapshot has them).
    /// </summary>
    public class TimestampRequest
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public Guid? SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);

        public Guid TierId { get; set; }
        public TimestampTier Tier { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc
        {
            get => Date.UtcDateTime;
            set => Date = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// Only the digest value is stored; its length tells the algorithm (SHA-1, SHA-256, SHA-384 or SHA-512).
        /// </summary>
        [NotMapped]
        public DigestAlgorithmAndValue DigestAlgorithmAndValue
        {
            get => DigestValue == null ? null : new DigestAlgorithmAndValue(getAlgorithmByLength(DigestValue.Length), DigestValue);
            set => DigestValue = value?.Value;
        }

        [Required, MaxLength(64)]
        public byte[] DigestValue { get; set; }

        [NotMapped]
        public TimeSpan Duration { get; set; }

        public int DurationMS
        {
            get => (int)Duration.TotalMilliseconds;
            set => Duration = TimeSpan.FromMilliseconds(value);
        }

        public bool Success { get; set; }

        /// <summary>
        /// Date tag of the stored TSP messages (yyyyMMddHHmmssfff in the default time zone); null when none was stored.
        /// </summary>
        public long? BlobDateTag { get; set; }

        [NotMapped]
        public string RequestBlobName => $"{BlobDateTag}-{Id}.tsq";

        [NotMapped]
        public string ResponseBlobName => $"{BlobDateTag}-{Id}.tsr";

        public List<TimestampProviderCall> ProviderCalls { get; set; }

        private static DigestAlgorithm getAlgorithmByLength(int length) => length switch
        {
            20 => DigestAlgorithm.SHA1,
            32 => DigestAlgorithm.SHA256,
            48 => DigestAlgorithm.SHA384,
            64 => DigestAlgorithm.SHA512,
            _ => throw new NotSupportedException($"Unsupported digest length: {length}"),
        };
    }
}
