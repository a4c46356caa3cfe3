/*
 * Holds the tuning values of enrollment batch runs: concurrency, entry and run timeouts, pauses
 * after transient failures, retry limits and backoff, the upload ticket lifetime and size limits.
 */
namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Limits of the CSV enrollment batches; BioEnrollmentBatchRunPolicy clamps the run and entry times.
/// </summary>
public class BioEnrollmentBatchConfig
{
	public int ConcurrentEntriesPerBatch { get; set; }
	public TimeSpan EntryTimeout { get; set; }
	public TimeSpan MaxRunDuration { get; set; }
	/// <summary>
	/// Nullable, so the pause after transient failures can be left unset.
	/// </summary>
	public int? PauseAfterConsecutiveTransientFailures { get; set; }
	public TimeSpan PauseDuration { get; set; }
	public int MaxPauseDurationMultiplier { get; set; }
	public int MaxConsecutiveRunFailures { get; set; }
	public int MaxAttemptsPerEntry { get; set; }
	public TimeSpan RetryBackoff { get; set; }
	public TimeSpan DatabaseCooldownTime { get; set; }
	public TimeSpan UploadTicketLifetime { get; set; }
	public long EntryMaxLength { get; set; }
	public long MaxFileLengthOnInMemoryStorage { get; set; }
	public int EntriesInsertBulkSize { get; set; }
}
