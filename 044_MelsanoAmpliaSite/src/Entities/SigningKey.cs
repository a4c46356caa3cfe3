/*
 * Stores a signing key that belongs to a subscription and a key-store partition. It carries its
 * certificates, an optional associated CA, soft-delete and purge state, CSR size and checksum, and
 * key-store parameters kept as JSON. Setting Name also refreshes NormalizedName. Type and Size may
 * be null and have obsolete getters. Callers should use GetType and GetSize instead, which fall
 * back to a CSR's public key when the stored value is missing.
 */
using System;
using System.Collections.Generic;
using Melsano.Commons.BlobStorage;

using Melsano.Spa.Engine;
using Melsano.Amplia.Api;
using Melsano.Pki;
using Melsano.Spa.Engine.Entities;
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Site.KeyStores;

namespace Melsano.Amplia.Site.Entities
{
    public class SigningKey
    {
        [Key]
        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

        public Subscription Subscription { get; set; }

        public List<Certificate> Certificates { get; set; }

		/// <summary>
		/// Backing field for Name, so the setter can keep NormalizedName in step.
		/// </summary>
		string name;
		[Required]
		[MaxLength(50)]
		public string Name
		{
			get => name;
			set
			{
				this.name = value;
				// NormalizedName has a private setter and changes only here. A null Name gives a
				// null NormalizedName.
				this.NormalizedName = value == null ? null : value.DbNormalize();
			}
		}

		[MaxLength(50)]
		public string NormalizedName { get; private set; }

		public Guid PartitionId { get; set; }

		public KeyStorePartition Partition { get; set; }

		public string KeyStoreParametersJson { get; set; }

        public CA AssociatedCA { get; set; }

        /// <summary>
        /// True once DateDeleted is set, whether or not DatePurged is.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsDeleted => DateDeleted.HasValue;

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateDeleted { get; set; }
        
		public DateTime? DateDeletedUtc
        {
            get => DateDeleted?.UtcDateTime;
            set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }


        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DatePurged{ get; set; }

        public DateTime? DatePurgedUtc
        {
            get => DatePurged?.UtcDateTime;
            set => DatePurged = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

		/// <summary>
		/// Nullable link to the Agent that approved the purge.
		/// </summary>
		public Guid? PurgeApproverId { get; set; }
		public Agent PurgeApprover { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public KeyDeletionReasons? DeletionReason { get; set; }

		/// <summary>
		/// Converts between the enum and its short code through EnumEncoding. Only null maps to
		/// null here, so an empty string is passed on to GetValue.
		/// </summary>
		[MaxLength(3)]
		public string DeletionReasonCode { get => DeletionReason == null? null : EnumEncoding.GetCode(DeletionReason.Value); set => DeletionReason = value == null ? null : EnumEncoding.GetValue<KeyDeletionReasons>(value); }

		public int? CsrLength { get; set; }
        [MaxLength(40)]
        public string CsrChecksum { get; set; }


        public void SetCsrInfo(BlobInfo blobInfo)
        {
            // Copies the blob's length, cast to int, and its checksum, so the CSR can be matched
            // to this key later.
            this.CsrLength = (int)blobInfo.Length;
            this.CsrChecksum = blobInfo.Checksum;
        }

        public bool IsPinProtected { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public KeyTypes? Type { [Obsolete("Use GetType() instead")] get; set; }

		/// <summary>
		/// Unlike DeletionReasonCode, both null and an empty string clear Type.
		/// </summary>
		[MaxLength(3)]
		public string TypeCode { get => Type == null ? null : EnumEncoding.GetCode(Type.Value); set => Type = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<KeyTypes>(value); }

        /// <summary>
        /// A stored Type always wins. If Type is null, the type comes from the CSR's public-key
        /// algorithm. If there is neither a Type nor a CSR, it throws.
        /// </summary>
        public KeyTypes GetType(Csr csr)
        {
            var type = Type;
            if (type == null)
            {
                if (csr == null)
                    throw new Exception($"Cannot determine key {Id} type");
                else
                    type = csr.SubjectPublicKey.Algorithm.ToKeyType();
            }
            return type.Value;
        }

        /// <summary>
        /// False when Type is null, even if a CSR would show an AES key.
        /// </summary>
        public bool IsAes => this.Type == KeyTypes.Aes;

        public int? Size { [Obsolete("Use GetSize() instead")] get; set; }

        /// <summary>
        /// Same fallback order as GetType: the stored Size first, then the key size of the CSR's
        /// public key, and an exception when both are missing.
        /// </summary>
        public int GetSize(Csr csr)
        {
            var size = this.Size;
            if (size == null)
            {
                if (csr == null)
                    throw new Exception($"Cannot determine key {Id} type");
                else
                    size = csr.SubjectPublicKey.KeySize;
            }
            return size.Value;
        }

        public KeyStoreParameters GetKeyStoreParameters()
        {
            // Null or empty JSON gives null rather than an empty parameter set.
            if (string.IsNullOrEmpty(this.KeyStoreParametersJson))
                return null;
            else
                return KeyStoreParameters.DecodeJson(this.KeyStoreParametersJson);
        }
        public void SetKeyStoreParameters(KeyStoreParameters keyStoreParameters)
        {
            // A null argument clears the stored JSON.
            this.KeyStoreParametersJson = keyStoreParameters?.Encode();
        }

		public Guid? ManagedCertificateToBeIssuedId { get; set; }

		[MaxLength(50)]
		public string ManagedCertificateToBeIssuedOrderNumber { get; set; }
	}
}
