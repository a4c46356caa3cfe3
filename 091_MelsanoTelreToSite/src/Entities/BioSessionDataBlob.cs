using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Data blob created or used during a biometric session. 
	/// </summary>
	public class BioSessionDataBlob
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
		/// ID of session that this data blob is associated with.
		/// </summary>
		public Guid SessionId { get; set; }
		/// <summary>
		/// Session that this data blob is associated with.
		/// </summary>
		public BioSession Session { get; set; }

		/// <summary>
		/// Type of this data blob.
		/// </summary>
		[NotMapped]
		public BioSessionDataBlobTypes Type { get; set; }

		/// <summary>
		/// Coded representation of property Type.
		/// </summary>
		[Required]
		[MaxLength(8)]
		public string TypeCode
		{
			// The enum is not mapped, so this code string is what the database stores, limited to
			// 8 characters. Reading it back restores Type through the same encoding, so changing
			// an enum's code breaks rows that are already stored.
			get => EnumEncoding.GetCode(Type);
			set => Type = EnumEncoding.GetValue<BioSessionDataBlobTypes>(value);
		}

		/// <summary>
		/// Version of this data blob.
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Content type for this data blob.
		/// </summary>
		[Required]
		[MaxLength(255)]
		public string ContentType { get; set; }

		/// <summary>
		/// UTC date this blob was created, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// UTC date this blob was created.
		/// </summary>
		public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// SHA-256 digest of the processed image, in hex.
		/// </summary>
		[MaxLength(Melsano.TelreTo.Site.Classes.Constants.BioSessionDataBlobHashLength)]
		public string EncryptedContentDigest { get; set; }

		/// <summary>
		/// Byte length of the processed image.
		/// </summary>
		public int? EncryptedContentLength { get; set; }

		/// <summary>
		/// Information about the processed image.
		/// </summary>
		[NotMapped]
		public DataBlobInfo EncryptedContentInfo
		{
			get
			{
				// Only the length decides whether info exists. A row with a length but no digest
				// still yields an info object whose digest is null.
				if (!EncryptedContentLength.HasValue) return null;
				return new DataBlobInfo(EncryptedContentLength.Value, EncryptedContentDigest);
			}
			set
			{
				// Assigning null clears both columns together, so digest and length are always
				// written as a pair.
				EncryptedContentDigest = value?.Digest;
				EncryptedContentLength = value?.Length;
			}
		}

		/// <summary>
		/// SHA-256 digest of the original image, in hex.
		/// </summary>
		[MaxLength(Melsano.TelreTo.Site.Classes.Constants.BioSessionDataBlobHashLength)]
		public string RawContentDigest { get; set; }

		/// <summary>
		/// Byte length of the original image.
		/// </summary>
		public int? RawContentLength { get; set; }

		/// <summary>
		/// Information about the original image.
		/// </summary>
		[NotMapped]
		public DataBlobInfo RawContentInfo
		{
			get
			{
				// Same rule as the processed image: a missing raw length means no raw info,
				// whatever the digest column holds.
				if (!RawContentLength.HasValue) return null;
				return new DataBlobInfo(RawContentLength.Value, RawContentDigest);
			}
			set
			{
				// Setting null clears both raw columns, keeping them consistent with the getter's
				// null check.
				RawContentDigest = value?.Digest;
				RawContentLength = value?.Length;
			}
		}

		/// <summary>
		/// FaceTec FaceAPI match level.
		/// </summary>
		public int? MatchLevel { get; set; }

		/// <summary>
		/// Pass/fail status of the liveness 2D check, only for the LivenessSnapshotZoom type.
		/// </summary>
		public bool? Liveness2dPass { get; set; }

		/// <summary>
		/// Related datavalid session, only when this blobs belongs to one.
		/// </summary>
		public DatavalidSession OfDatavalidSession { get; set; }

		/// <summary>
		/// Related FortFace session, only when this blobs belongs to one.
		/// </summary>
		public FortFaceSession OfFortFaceSession { get; set; }
	}
}
