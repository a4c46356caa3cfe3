using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;

// ReSharper disable ArrangeThisQualifier
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
/// Enrolls one entry against the provider and records its outcome durably,
/// each entry in its own database transaction.
/// </summary>
public class BioEnrollmentBatchEntryProcessor {
	private readonly ILogger<BioEnrollmentBatchEntryProcessor> logger;
	private readonly ITimeProvider timeProvider;
	private readonly IOptions<BioConfig> bioConfig;
	private readonly AppDbContext dbContext;
	private readonly RequestContext requestContext;
	private readonly IBioEnrollmentBatchEntryEnroller enroller;
	private readonly BioEnrollmentBatchesRepository batchesRepository;

	/// <summary>
	/// Creates a new instance of the <see cref="BioEnrollmentBatchEntryProcessor"/> class.
	/// </summary>
	public BioEnrollmentBatchEntryProcessor(
		ILogger<BioEnrollmentBatchEntryProcessor> logger,
		ITimeProvider timeProvider,
		IOptions<BioConfig> bioConfig,
		AppDbContext dbContext,
		RequestContext requestContext,
		IBioEnrollmentBatchEntryEnroller enroller,
		BioEnrollmentBatchesRepository batchesRepository
	) {
		this.logger = logger;
		this.timeProvider = timeProvider;
		this.bioConfig = bioConfig;
		this.dbContext = dbContext;
		this.requestContext = requestContext;
		this.enroller = enroller;
		this.batchesRepository = batchesRepository;
	}

	/// <summary>
	/// Records an entry's outcome in its own database transaction: system wide
	/// problems are retried on the next pass without burning an attempt; everything
	/// else is retried with back off until the budget runs out.
	/// </summary>
	/// <param name="batch">The batch the entry belongs to.</param>
	/// <param name="entryId">The entry.</param>
	/// <param name="cause">The error.</param>
	/// <param name="transient">Whether the cause is no fault of the entry's own.</param>
	/// <param name="ct">Cancellation.</param>
	private async Task<BioEnrollmentBatchEntryOutcomes> recordAsync(BioEnrollmentBatch batch, Guid entryId, Exception cause, bool transient, CancellationToken ct) {
		try {
			// Clearing the tracker drops whatever state the failed attempt left, so only the
			// reloaded entry is saved here.
			dbContext.ChangeTracker.Clear();
			BioEnrollmentBatchEntry entry = await loadEntryAsync(entryId, ct);
			// An entry that already has a processing date was finished elsewhere; it is left
			// untouched.
			if (entry.DateProcessed.HasValue) {
				return BioEnrollmentBatchEntryOutcomes.Skipped;
			}
			if (entry.EnrollmentId is Guid sessionId) {
				// A session left open by the failed attempt is ended before the entry is retried
				// or failed.
				await endOpenSessionAsync(sessionId, ct);
			}
			// Non-transient errors finish the entry on the first occurrence and consume no attempt
			// budget.
			if (!transient) {
				entry.DateProcessed = timeProvider.Now;
				entry.Failure = BioEnrollmentBatchFailures.Create(entry.Id, null, cause);
				logger.LogError(cause, "An error occurred while processing Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId}", batch.Id, entry.Id);
				// Saves ignore the caller's token so an outcome already decided is still persisted
				// during shutdown.
				await saveWithRetryAsync(CancellationToken.None);
				return BioEnrollmentBatchEntryOutcomes.Failed;
			}
			entry.EnrollmentId = null;
			BioEnrollmentBatchConfig config = bioConfig.Value.EnrollmentBatch;
			bool systemic = BioEnrollmentBatchFailures.IsSystemic(cause);
			// Systemic errors do not count against the entry, so a system wide outage cannot
			// exhaust every entry's attempts.
			if (!systemic) {
				++entry.Attempts;
			}
			// A configured maximum below 1 is treated as 1, so the first counted transient failure
			// ends the entry.
			if (!systemic && entry.Attempts >= Math.Max(1, config.MaxAttemptsPerEntry)) {
				entry.DateProcessed = timeProvider.Now;
				entry.Failure = BioEnrollmentBatchFailures.Create(entry.Id, BioEnrollmentBatchEntryFailures.TransientErrorRetriesExhausted, cause);
				logger.LogError(cause, "Giving up on Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId} after {Attempts} attempts with transient errors", batch.Id, entry.Id, entry.Attempts);
				await saveWithRetryAsync(CancellationToken.None);
				return BioEnrollmentBatchEntryOutcomes.Exhausted;
			}
			// Linear back off. Example: a 30 second back off after attempt 3 schedules the next
			// try 90 seconds out; a systemic error at zero attempts still waits one back off.
			entry.NextAttempt = timeProvider.Now + config.RetryBackoff * Math.Max(1, entry.Attempts);
			logger.LogWarning(cause, "Transient error on Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId} (attempt {Attempts}, systemic: {Systemic}); next attempt at {NextAttempt}", batch.Id, entry.Id, entry.Attempts, systemic, entry.NextAttempt);
			await saveWithRetryAsync(CancellationToken.None);
			// A missing provider session is reported separately from other transient errors,
			// though it is scheduled for retry the same way.
			return cause is ApiException { ErrorCode: ErrorCodesV2.BioEnrollmentSessionDoesNotExist }
				? BioEnrollmentBatchEntryOutcomes.BeingInvalidated
				: BioEnrollmentBatchEntryOutcomes.Transient;
		} catch (OperationCanceledException) when (ct.IsCancellationRequested) {
			throw;
		} catch (Exception ex) {
			// Failing to record leaves the entry pending with its previous state, so it is picked
			// up again later.
			logger.LogError(ex, "Could not record the outcome of Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId}; it stays pending", batch.Id, entryId);
			return BioEnrollmentBatchEntryOutcomes.Unrecorded;
		}
	}

	/// <summary>
	/// Records an attempt that did not run to the end: the session it left open is
	/// ended and the attempt counted; an entry out of attempts is finished as
	/// exhausted, returning that outcome.
	/// </summary>
	/// <param name="batch">The batch the entry belongs to.</param>
	/// <param name="entry">The entry.</param>
	/// <param name="ct">Cancellation.</param>
	private async Task<BioEnrollmentBatchEntryOutcomes?> recordInterruptionAsync(BioEnrollmentBatch batch, BioEnrollmentBatchEntry entry, CancellationToken ct) {
		try {
			// Precondition: the entry still holds the session id of the interrupted attempt; a
			// null id throws and is reported as unrecorded.
			await endOpenSessionAsync((Guid)entry.EnrollmentId!, ct);
			logger.LogWarning("Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId}: a previous attempt was interrupted while with the provider (session {SessionId})", batch.Id, entry.Id, entry.EnrollmentId);
			entry.EnrollmentId = null;
			// An interruption always counts as an attempt, so an entry that keeps crashing
			// mid-call eventually stops being retried.
			++entry.Attempts;
			if (entry.Attempts >= Math.Max(1, bioConfig.Value.EnrollmentBatch.MaxAttemptsPerEntry)) {
				entry.DateProcessed = timeProvider.Now;
				entry.Failure = BioEnrollmentBatchFailures.Create(entry.Id, BioEnrollmentBatchEntryFailures.TransientErrorRetriesExhausted, null, "The last attempt was interrupted while with the provider");
				await saveWithRetryAsync(CancellationToken.None);
				return BioEnrollmentBatchEntryOutcomes.Exhausted;
			}
			await saveWithRetryAsync(CancellationToken.None);
			// Null means the entry was not finished and may be attempted again.
			return null;
		} catch (OperationCanceledException) when (ct.IsCancellationRequested) {
			throw;
		} catch (Exception ex) {
			logger.LogError(ex, "Could not record the interruption of Batch {BioEnrollmentBatchId} Entry {BioEnrollmentBatchEntryId}; it stays pending", batch.Id, entry.Id);
			return BioEnrollmentBatchEntryOutcomes.Unrecorded;
		}
	}

	/// <summary>Ends a session; an already ended one is none of the concern.</summary>
	/// <param name="sessionId">The session.</param>
	/// <param name="ct">Cancellation.</param>
	private Task<int> endOpenSessionAsync(Guid sessionId, CancellationToken ct) {
		return BioEnrollmentBatchFailures.RetryDatabaseAsync(
			() => batchesRepository.EndOpenSessionsAsync([sessionId], timeProvider.Now, ct),
			logger,
			"Batch entry session end",
			ct: ct
		);
	}

	/// <summary>Loads the entry; a deleted batch never comes through here.</summary>
	/// <param name="entryId">The identifier of the entry to load.</param>
	/// <param name="ct">Cancellation.</param>
	private async Task<BioEnrollmentBatchEntry> loadEntryAsync(Guid entryId, CancellationToken ct) {
		BioEnrollmentBatchEntry entry = await BioEnrollmentBatchFailures.RetryDatabaseAsync(
			() => dbContext.BioEnrollmentBatchEntries.FirstOrDefaultAsync(e => e.Id == entryId, ct),
			logger,
			"Batch entry load",
			ct: ct
		);
		return entry ?? throw new InvalidOperationException($"{nameof(BioEnrollmentBatchEntry)} not found: {entryId}");
	}

	/// <summary>Saves, retrying transient database errors.</summary>
	/// <param name="ct">Cancellation.</param>
	private Task<int> saveWithRetryAsync(CancellationToken ct) {
		return BioEnrollmentBatchFailures.RetryDatabaseAsync(
			() => dbContext.SaveChangesAsync(ct),
			logger,
			"Batch entry save",
			ct: ct
		);
	}

	/// <summary>Reads an archive entry's whole contents into memory.</summary>
	/// <param name="zipEntry">The archive entry.</param>
	/// <param name="ct">Cancellation.</param>
	private static async Task<byte[]> readZipEntryBytesAsync(ZipArchiveEntry zipEntry, CancellationToken ct) {
		using Stream entryStream = zipEntry.Open();
		// The declared length only presizes the buffer; a negative length starts empty, and one
		// beyond int range throws instead of truncating.
		using var ms = new MemoryStream(checked((int)Math.Max(zipEntry.Length, 0)));
		await entryStream.CopyToAsync(ms, ct);
		return ms.ToArray();
	}
}
