/*
 * Models an enrollment batch, its entries and the failure recorded for an entry, as stored in the
 * database. Dates are DateTimeOffset in memory and map through DateTime columns in UTC, while
 * enums map through short codes via EnumEncoding. A batch holds its entries, and each entry may
 * link to an enrollment session and to one failure row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A CSV/zip batch of subjects to enroll (table BioEnrollmentBatches); its entries are processed by
/// the enrollment batch jobs.
/// </summary>
public class BioEnrollmentBatch
{
	/// <summary>
	/// The database does not generate ids, so one must be assigned before insert.
	/// </summary>
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SubscriptionId { get; set; }
	/// <summary>
	/// Built from SubscriptionId on every read; it has no column of its own.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);
	public Guid CreatedById { get; set; }

	[NotMapped]
	public DateTimeOffset DateCreated { get; set; }
	/// <summary>
	/// The stored column keeps only UTC, so 10:00 at -03:00 is stored as 13:00 and read back as
	/// 13:00 at +00:00.
	/// </summary>
	public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

	[NotMapped]
	public DateTimeOffset? DateEnded { get; set; }
	public DateTime? DateEndedUtc { get => DateEnded?.UtcDateTime; set => DateEnded = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

	[NotMapped]
	public BioEnrollmentBatchStates State { get; set; }
	/// <summary>
	/// The enum is stored as a code of at most three characters.
	/// </summary>
	[MaxLength(3)]
	public string StateCode { get => EnumEncoding.GetCode(State); set => State = EnumEncoding.GetValue<BioEnrollmentBatchStates>(value); }

	[NotMapped]
	public BioEnrollmentBatchAbortReasons? AbortReason { get; set; }
	/// <summary>
	/// A null reason maps to a null code, and back.
	/// </summary>
	[MaxLength(3)]
	public string? AbortReasonCode { get => AbortReason.HasValue ? EnumEncoding.GetCode(AbortReason.Value) : null; set => AbortReason = value != null ? EnumEncoding.GetValue<BioEnrollmentBatchAbortReasons>(value) : null; }

	[MaxLength(256)]
	public string FileName { get; set; } = default!;
	public long FileLength { get; set; }
	public string? FileDigest { get; set; }
	public string? DeclaredFileDigest { get; set; }
	public string? EncryptedFileDigest { get; set; }
	public string? BlobName { get; set; }
	public string? SourceBlobFolder { get; set; }
	public string? SourceBlobName { get; set; }
	public string? SourceUploadTicket { get; set; }
	public int SourceSegmentCount { get; set; }
	public Guid? UploadBlobName { get; set; }

	public bool OverrideIfAlreadyEnrolled { get; set; }
	public bool CheckLiveness2d { get; set; }

	public int RunGeneration { get; set; }
	public int ConsecutiveRunFailures { get; set; }
	public int ConsecutiveOrphanSweeps { get; set; }

	[NotMapped]
	public DateTimeOffset? LastPaused { get; set; }
	public DateTime? LastPausedUtc { get => LastPaused?.UtcDateTime; set => LastPaused = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

	[NotMapped]
	public DateTimeOffset? LastRunActivity { get; set; }
	public DateTime? LastRunActivityUtc { get => LastRunActivity?.UtcDateTime; set => LastRunActivity = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

	/// <summary>
	/// Set while the CSV report job is queued; a second report waits until it is cleared.
	/// </summary>
	public string? CsvReportJobId { get; set; }

	public Guid? CsvReportBlobId { get; set; }

	/// <summary>
	/// Not nullable, so with no report yet it holds the default value, which is stored as
	/// DateTime.MinValue.
	/// </summary>
	[NotMapped]
	public DateTimeOffset CsvReportBlobDate { get; set; }
	public DateTime CsvReportBlobDateUtc { get => CsvReportBlobDate.UtcDateTime; set => CsvReportBlobDate = new DateTimeOffset(value, TimeSpan.Zero); }

	/// <summary>
	/// Null unless loaded or assigned.
	/// </summary>
	public List<BioEnrollmentBatchEntry>? Entries { get; set; }
}

/// <summary>
/// One file of a batch (table BioEnrollmentBatchEntries).
/// </summary>
public class BioEnrollmentBatchEntry
{
	/// <summary>
	/// Assigned by the application, like the batch id.
	/// </summary>
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid BatchId { get; set; }
	/// <summary>
	/// Null unless loaded; BatchId alone holds the link.
	/// </summary>
	public BioEnrollmentBatch? Batch { get; set; }

	[MaxLength(256)]
	public string Path { get; set; } = default!;
	public string? PathDigest { get; set; }
	[MaxLength(256)]
	public string? ContentType { get; set; }
	public long Length { get; set; }
	public string? SubjectIdentifier { get; set; }

	[NotMapped]
	public DateTimeOffset DateModified { get; set; }
	public DateTime DateModifiedUtc { get => DateModified.UtcDateTime; set => DateModified = new DateTimeOffset(value, TimeSpan.Zero); }

	[NotMapped]
	public DateTimeOffset? DateProcessed { get; set; }
	public DateTime? DateProcessedUtc { get => DateProcessed?.UtcDateTime; set => DateProcessed = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

	public int Attempts { get; set; }
	[NotMapped]
	public DateTimeOffset? NextAttempt { get; set; }
	public DateTime? NextAttemptUtc { get => NextAttempt?.UtcDateTime; set => NextAttempt = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }

	public Guid? EnrollmentId { get; set; }
	public BioEnrollmentSession? Enrollment { get; set; }

	public BioEnrollmentBatchEntryFailure? Failure { get; set; }
}

/// <summary>
/// Why an entry failed (table BioEnrollmentBatchEntriesFailures, keyed by the entry).
/// </summary>
public class BioEnrollmentBatchEntryFailure
{
	/// <summary>
	/// The key is the entry's id, so an entry has at most one failure row.
	/// </summary>
	[Key]
	public Guid EntryId { get; set; }
	public BioEnrollmentBatchEntry? Entry { get; set; }

	[NotMapped]
	public BioEnrollmentBatchEntryFailures? Failure { get; set; }
	[MaxLength(3)]
	public string? FailureCode { get => Failure.HasValue ? EnumEncoding.GetCode(Failure.Value) : null; set => Failure = value != null ? EnumEncoding.GetValue<BioEnrollmentBatchEntryFailures>(value) : null; }

	/// <summary>
	/// Stored as the enum itself, not through an EnumEncoding code.
	/// </summary>
	public ErrorCodesV2? ErrorCode { get; set; }
	[MaxLength(1024)]
	public string? Details { get; set; }
}
