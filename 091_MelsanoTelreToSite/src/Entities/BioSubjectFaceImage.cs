using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DatabaseGeneratedAttribute = System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Represents a face image that is the reference for one or more subject ID.
	/// </summary>
	public class BioSubjectFaceImage
	{
		/// <summary>
		/// Blob ID.
		/// </summary>
		[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		/// <summary>
		/// Blob ID.
		/// </summary>
		public Guid BlobId => Id;

		/// <summary>
		/// ID of the owner bio subject.
		/// </summary>
		public Guid SubjectId { get; set; }

		/// <summary>
		/// Owner bio subject.
		/// </summary>
		public BioSubject Subject { get; set; }

		/// <summary>
		/// Subject(s) that have this face as current
		/// </summary>
		public List<BioSubject> CurrentOf { get; set; }

		/// <summary>
		/// ID of the session where the face image was detected, if applicable.
		/// </summary>
		public Guid? OriginSessionId { get; set; }

		/// <summary>
		/// Session where the face image was detected, if applicable.
		/// </summary>
		public BioSession OriginSession { get; set; }

		/// <summary>
		/// Version of the blob metadata of this face image.
		/// </summary>
		public int BlobVersion { get; set; }

		/// <summary>
		/// Self match level of this face image, if applicable.
		/// </summary>
		public int? SelfMatchLevel { get; set; }

		/// <summary>
		/// Self match level of this face image, when <code>Low</code> quality applies
		/// </summary>
		public int? LowQualitySelfMatchLevel { get; set; }

		/// <summary>
		/// Content type used to store this blob.
		/// </summary>
		[Required]
		[MaxLength(255)]
		public string BlobContentType { get; set; }

		/// <summary>
		/// UTC date the blob was created, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// UTC date the blob was created.
		/// </summary>
		public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// Collection of sessions where this face image was used to match with an identification document.
		/// </summary>
		public List<BioIdentificationDocumentFaceMatchingSession> DocumentMatchingSessions { get; set; }
	}
}
