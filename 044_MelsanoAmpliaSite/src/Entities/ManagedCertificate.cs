/*
 * Records a certificate managed for a signing key. It holds the order number, type and subject
 * details, an optional link to the issued Certificate, and an expiry date. Metadata is kept in
 * memory as a dictionary and persisted as JSON through MetadataJson. The dates are held as
 * DateTimeOffset and stored as UTC DateTime.
 */
using System;
using System.Collections.Generic;
using Melsano.Commons.BlobStorage;
using Newtonsoft.Json;
using Melsano.Spa.Engine;
using Melsano.Amplia.Api;
using Melsano.Pki;
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Api.CertificateFormatting;

namespace Melsano.Amplia.Site.Entities
{
    public class ManagedCertificate
    {
        [Key]
        public Guid Id { get; set; }

        public Guid KeyId { get; set; }

        public SigningKey Key { get; set; }

        /// <summary>
        /// Nullable, so a record can exist with no linked Certificate.
        /// </summary>
        public Guid? CertificateId { get; set; }

        public Certificate Certificate { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset DateCreated { get; set; }

        public DateTime DateCreatedUtc
        {
            get => DateCreated.UtcDateTime;
            // Not nullable. A DateTimeOffset left unset reads back as DateTimeOffset.MinValue in
            // UTC.
            set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
        }

		[MaxLength(50)]
		public string OrderNumber { get; set; }

		[MaxLength(100)]
		public string CertificateType { get; set; }

		[MaxLength(50)]
		public string SubjectIdentifier { get; set; }

		[MaxLength(200)]
		public string SubjectDisplayName { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public Dictionary<string, List<string>> Metadata { get; set; }

		public string MetadataJson
		{
			// Serializes again on every read, so changes made to Metadata show up the next time
			// this is read. A null Metadata is stored as null.
			get => Metadata == null ? null : JsonConvert.SerializeObject(Metadata);
			// Each assignment replaces Metadata with a newly deserialized dictionary.
			set => Metadata = value == null ? null : JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(value);
		}

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset DateExpires { get; set; }

        public DateTime DateExpiresUtc
        {
            get => DateExpires.UtcDateTime;
            set => DateExpires = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
