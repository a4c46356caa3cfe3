/*
 * Keeps the stored record of one key-store partition, optionally tied to a subscription, with its
 * protected state, PIN and PUK data, SMS number, OTP clients and signing keys. Attempt locks for
 * PIN, PUK and SMS sit in separate AuthenticationLock properties. Each date is a DateTimeOffset in
 * memory that is marked NotMapped and is persisted through a paired UTC DateTime property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json;
using Melsano.Spa.Engine;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.KeyStores;
namespace Melsano.Amplia.Site.Entities
{
    public class KeyStorePartition : IKeyStorePartitionInfo
    {
        [Key]
        public Guid Id { get; set; }

        public Guid? SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);

        [Required]
        [MaxLength(50)]
        public string KeyStore { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsRoot => string.IsNullOrEmpty(Name);

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateCreated { get; set; }

        public DateTime? DateCreatedUtc
        {
            get => DateCreated?.UtcDateTime;
            // The stored value is read as UTC with a zero offset. The constructor throws if the
            // DateTime has Local kind and the machine's offset is not zero.
            set => DateCreated = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        public string ProtectedState { get; set; }

        public byte[] ProtectedPin { get; set; }

        public string PinProtectionKeyDerivationParams { get; set; }

        public AuthenticationLock PinLock { get; set; }

        public AuthenticationLock PukLock { get; set; }

		/// <summary>
		/// Any value whose IsPin is false gets the PUK lock.
		/// </summary>
		public AuthenticationLock GetPinOrPukLock(PinOrPuk pinOrPuk)
        {
			if (pinOrPuk.IsPin)
				return this.PinLock;
			else
				return this.PukLock;
		}

		[MaxLength(16)]
        public string SmsAuthNumber { get; set; }

        public AuthenticationLock SmsLock { get; set; }

        public List<OtpClient> OtpClients { get; set; }

        public List<SigningKey> Keys { get; set; }

        #region MACHINE STATE PROPERTIES

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateDeleted { get; set; }
        /// <summary>
        /// Same UTC round trip as DateCreatedUtc. A null here clears DateDeleted.
        /// </summary>
        public DateTime? DateDeletedUtc
        {
            get => DateDeleted?.UtcDateTime;
            set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }


        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DatePurged { get; set; }
        public DateTime? DatePurgedUtc
        {
            get => DatePurged?.UtcDateTime;
            set => DatePurged = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        #endregion MACHINE STATE PROPERTIES
    }
}
