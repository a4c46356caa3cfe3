/*
 * Holds the state of a remote signature between calls. It stores the hash to sign, its digest
 * algorithm, an optional certificate, the resulting signature, serialized data and a KeepUntil
 * time, all under one subscription.
 */
using Melsano.Pki;
using Melsano.TelreTo.Site.Jobs;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class RemoteSignatureState
    {
        /// <summary>
        /// The key is not database-generated, so callers must assign Id.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        [MaxLength(64)]
        public byte[] ToSignHash { get; set; }

        [NotMapped]
        public DigestAlgorithm DigestAlgorithm { get; set; }
        [MaxLength(10)]
        public string DigestAlgorithmName
        {
            get
            {
                return DigestAlgorithm?.Name;
            }
            set
            {
                // The algorithm is stored by name. A null or empty name loads as a null algorithm,
                // a null algorithm stores null, and any other name is resolved through
                // DigestAlgorithm.GetInstanceByName.
                DigestAlgorithm = !string.IsNullOrEmpty(value) ? DigestAlgorithm.GetInstanceByName(value) : null;
            }
        }

        public Guid? CertificateId { get; set; }
        public Certificate Certificate { get; set; }

        [MaxLength(512)]
        public byte[] Signature { get; set; }

        public string SerializedData { get; set; }

        public bool CertificateIsPredetermined { get; set; }

        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new(SubscriptionId);

        [NotMapped]
        public DateTimeOffset KeepUntil { get; set; }

        /// <summary>
        /// KeepUntil is persisted as UTC, and the loaded value is rebuilt at offset zero.
        /// </summary>
        public DateTime KeepUntilUtc { get => KeepUntil.UtcDateTime; set => KeepUntil = new DateTimeOffset(value, TimeSpan.Zero); }
    }
}
