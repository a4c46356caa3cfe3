using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// A subject of biometric sessions.
	/// </summary>
	public class BioSubject
	{
		/// <summary>
		/// Subject ID.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		/// <summary>
		/// An identifier for the subject (must be unique in a subscription)
		/// </summary>
		[Required]
		[MaxLength(Constants.BioSubjectIdentifierMaxLength)]
		public string Identifier { get; set; }

		/// <summary>
        /// Format for the subject Identifier
        /// </summary>
        [NotMapped]
        public BioSubjectIdentifierFormats? IdentifierFormat { get; set; }

        /// <summary>
        /// Coded representation of property IdentifierFormat.
        /// </summary>
        [MaxLength(5)]
        public string IdentifierFormatCode
        {
            get
            {
                // A null format is stored as a null column rather than as a code, because the
                // column is optional.
                if (IdentifierFormat == null)
                    return null;
                // The stored code must fit the 5-character column.
                return EnumEncoding.GetCode(IdentifierFormat.Value);
            }
            set
            {
                // Empty or whitespace-only codes read back as no format instead of being passed to
                // the decoder. So "" and "  " both become null.
                IdentifierFormat = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<BioSubjectIdentifierFormats>(value);
            }
        }

		/// <summary>
		/// ID of the subscription that this subject belongs to.
		/// </summary>
		public Guid SubscriptionId { get; set; }
		/// <summary>
		/// Subscription that this subject belongs to.
		/// </summary>
		public Subscription Subscription { get; set; }

		/// <summary>
		/// Associated subscription specifier.
		/// </summary>
		[NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

		/// <summary>
		/// ID of current face image for this subject, used for event-based interactions.
		/// </summary>
		public Guid? CurrentFaceId { get; set; }
		/// <summary>
		/// Current face image for this subject, used for event-based interactions.
		/// </summary>
		public BioSubjectFaceImage CurrentFace { get; set; }

		/// <summary>
		/// ID of current identification document for this subject, used for event-based interactions.
		/// </summary>
		public Guid? CurrentIdentificationDocumentId { get; set; }
		/// <summary>
		/// Current identification document for this subject, used for event-based interactions.
		/// </summary>
		public BioIdentificationDocument CurrentIdentificationDocument { get; set; }

		/// <summary>
		/// All face images for this subject.
		/// </summary>
		public List<BioSubjectFaceImage> FaceImages { get; set; }

		/// <summary>
		/// All identification documents for this subject.
		/// </summary>
		public List<BioIdentificationDocument> IdentificationDocuments { get; set; }

		/// <summary>
		/// All enrollment sessions for this subject.
		/// </summary>
		public List<BioEnrollmentSession> Enrollments { get; set; }

		/// <summary>
		/// All authentication sessions for this subject.
		/// </summary>
		public List<BioAuthenticationSession> Authentications { get; set; }

		/// <summary>
		/// All identification sessions for this subject.
		/// </summary>
		public List<BioIdentificationSession> Identifications { get; set; }

		/// <summary>
		/// All FaceTec AbIS records for this subject.
		/// </summary>
		public List<FaceTecAbisRecord> FaceTecAbisRecords { get; set; }

		/// <summary>
		/// UTC date this subject was created, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// UTC date this subject was created.
		/// </summary>
		public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// UTC date this subject was deleted, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset? DateDeleted { get; set; }

		/// <summary>
		/// UTC date this subject was deleted.
		/// </summary>
		public DateTime? DateDeletedUtc { get => DateDeleted?.UtcDateTime; set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

		/// <summary>
		/// Associated FaceTec subject, only when old Liveness authentications were performed on this subject.
		/// </summary>
		public FaceTecSubject FaceTecSubject { get; set; }
	}
}
