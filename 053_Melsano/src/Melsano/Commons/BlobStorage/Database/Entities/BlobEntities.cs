/*
 * Entity classes for the database blob store. A BlobRecord names a blob by folder and name and
 * points at a BlobContent row holding its bytes. A SegmentedUpload holds pending BlobSegment rows
 * until it expires. Dates live in UTC DateTime columns, and EntityDates turns them into
 * DateTimeOffset views.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Commons.BlobStorage.Database.Entities
{
	/// <summary>
	/// Dates are stored as UTC columns (suffix Utc); the DateTimeOffset properties are views of them.
	/// </summary>
	internal class BlobRecord
	{
		public int Id { get; set; }

		[Required, MaxLength(128)]
		public string Folder { get; set; }

		[Required, MaxLength(256)]
		public string Name { get; set; }

		/// <summary>
		/// Foreign key to the content row. The schema restricts deleting a content row that a
		/// record still references.
		/// </summary>
		public int ContentId { get; set; }
		public BlobContent Content { get; set; }

		[MaxLength(BlobStorageConstants.ChecksumMaxLength)]
		public string Digest { get; set; }

		public long Length { get; set; }

		public DateTime DateCreatedUtc { get; set; }
		public DateTime? DateModifiedUtc { get; set; }
		/// <summary>
		/// A non-null value marks the record as deleted. Only records with a null value must be
		/// unique per folder and name.
		/// </summary>
		public DateTime? DateDeletedUtc { get; set; }

		[NotMapped]
		public DateTimeOffset DateCreated { get => EntityDates.FromUtc(DateCreatedUtc); set => DateCreatedUtc = value.UtcDateTime; }

		[NotMapped]
		public DateTimeOffset? DateModified { get => EntityDates.FromUtc(DateModifiedUtc); set => DateModifiedUtc = value?.UtcDateTime; }

		[NotMapped]
		public DateTimeOffset? DateDeleted { get => EntityDates.FromUtc(DateDeletedUtc); set => DateDeletedUtc = value?.UtcDateTime; }
	}

	internal class BlobContent
	{
		public int Id { get; set; }

		[Required]
		public byte[] Value { get; set; }
	}

	internal class SegmentedUpload
	{
		public int Id { get; set; }

		[Required, MaxLength(128)]
		public string Folder { get; set; }

		[Required, MaxLength(256)]
		public string Name { get; set; }

		public DateTime ExpirationUtc { get; set; }

		[NotMapped]
		public DateTimeOffset Expiration { get => EntityDates.FromUtc(ExpirationUtc); set => ExpirationUtc = value.UtcDateTime; }
	}

	/// <summary>
	/// Deleted with its upload (cascade), so removing an expired upload removes its segments.
	/// </summary>
	internal class BlobSegment
	{
		public int Id { get; set; }

		public int UploadId { get; set; }
		public SegmentedUpload Upload { get; set; }

		/// <summary>
		/// Position of the segment within its upload.
		/// </summary>
		public int Number { get; set; }

		[Required]
		public byte[] Content { get; set; }
	}

	internal static class EntityDates
	{
		/// <summary>
		/// Marks the value as UTC before wrapping it. A DateTime of unspecified kind would
		/// otherwise be taken as local time and get the local offset.
		/// </summary>
		public static DateTimeOffset FromUtc(DateTime utc) => new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc));

		/// <summary>
		/// A null date stays null.
		/// </summary>
		public static DateTimeOffset? FromUtc(DateTime? utc) => utc == null ? null : FromUtc(utc.Value);
	}
}
