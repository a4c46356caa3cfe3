using RT.Comb;
using iTextSharp.text.pdf;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Numerics;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
/// Creates, pauses, resumes and aborts bulk enrollment batches (EnrollmentBatch), and runs the processing job.
/// </summary>
public partial class BioEnrollmentBatchService
{
	private ILogger<BioEnrollmentBatchService> logger;
	private ICombProvider combProvider;
	private ITimeProvider timeProvider;
	private IOptions<BioConfig> bioConfig;
	private AppDbContext dbContext;
	private BlobStorage blobStorage;
	private BioEnrollmentBatchUploadService uploadService;
	private BioEnrollmentBatchesRepository repository;
	private BioSubjectsService bioSubjectsService;
	private EncryptedStreamService encryptedStreamService;
	private TempFileProvider tempFileProvider;
	private RequestContext requestContext;
	private EntitiesRepository entitiesRepository;
	private IServiceScopeFactory serviceScopeFactory;
	private IOptions<GeneralConfig> generalConfig;
	private IBioEnrollmentBatchJobScheduler jobScheduler;
	private IBioEnrollmentBatchImportHook importHook;

	public static readonly IReadOnlyList<BioEnrollmentBatchStates> PausableStates = [BioEnrollmentBatchStates.Enqueued, BioEnrollmentBatchStates.Processing];

	public static readonly IReadOnlyList<BioEnrollmentBatchStates> AbortableStates = [BioEnrollmentBatchStates.Enqueued, BioEnrollmentBatchStates.Processing, BioEnrollmentBatchStates.Suspended];

	private static readonly List<string> SupportedContentTypes = ["text/csv", "text/plain"];

	private volatile bool entryProgressThisRun;

	private volatile bool batchLeftProcessing;

	private volatile bool suspensionRequested;

	private global::System.Diagnostics.Stopwatch runStopwatch;

	private TimeSpan runBudget;

	private volatile bool dispatchRoundDone;

	private volatile bool dispatchedThisRun;

	private int dispatchedCount;

	private int dispatchWave;

	private static int runBudgetClampWarned;

	private static int entryTimeoutClampWarned;

	private const int VerificationBufferSize = 1048576;

	private const int BulkInsertMaxAttempts = 5;

	public BioEnrollmentBatchService(
		ILogger<BioEnrollmentBatchService> logger,
		ICombProvider combProvider,
		ITimeProvider timeProvider,
		IOptions<BioConfig> bioConfig,
		AppDbContext dbContext,
		BlobStorage blobStorage,
		BioEnrollmentBatchUploadService uploadService,
		BioEnrollmentBatchesRepository repository,
		BioSubjectsService bioSubjectsService,
		EncryptedStreamService encryptedStreamService,
		TempFileProvider tempFileProvider,
		RequestContext requestContext,
		EntitiesRepository entitiesRepository,
		IServiceScopeFactory serviceScopeFactory,
		IOptions<GeneralConfig> generalConfig,
		IBioEnrollmentBatchJobScheduler jobScheduler,
		IBioEnrollmentBatchImportHook importHook)
	{
		this.logger = logger;
		this.combProvider = combProvider;
		this.timeProvider = timeProvider;
		this.bioConfig = bioConfig;
		this.dbContext = dbContext;
		this.blobStorage = blobStorage;
		this.uploadService = uploadService;
		this.repository = repository;
		this.bioSubjectsService = bioSubjectsService;
		this.encryptedStreamService = encryptedStreamService;
		this.tempFileProvider = tempFileProvider;
		this.requestContext = requestContext;
		this.entitiesRepository = entitiesRepository;
		this.serviceScopeFactory = serviceScopeFactory;
		this.generalConfig = generalConfig;
		this.jobScheduler = jobScheduler;
		this.importHook = importHook;
		runStopwatch = global::System.Diagnostics.Stopwatch.StartNew();
		runBudget = global::System.TimeSpan.MaxValue;
		dispatchWave = 1;
	}

	public async Task<BioEnrollmentBatch> GetRequiredByIdAsync(Guid id)
	{
		var batch = await repository.GetByIdAsync(id);
		if (batch == null) throw new ApiException(ErrorCodesV2.BIO_BATCH_NOT_FOUND, $"BioEnrollmentBatch not found: {id}");
		return batch;
	}

#region Pause, resume and abort

	/// <summary>
	/// Applies a user action on a batch in a transaction, together with its event, retrying on retryable
	/// database errors.
	/// </summary>
	private async Task<bool> tryUserTransitionAsync(Guid batchId, EventTypes eventType, Func<Task<int>> update,
		Func<BioEnrollmentBatchStates, bool> isTargetState, string what)
	{
		int? generationOfUnknownAttempt = null;
		var attempt = 1;
		while (true)
		{
			int runGeneration;
			try
			{
				using var transaction = await dbContext.Database.BeginTransactionAsync();
				runGeneration = await repository.GetRunGenerationAsync(batchId);
				// The generation this attempt would produce is fixed on the first attempt and kept
				// across retries, so a retry can tell whether the earlier, unacknowledged attempt
				// committed: that attempt bumped the run generation to this value.
				var attemptGeneration = generationOfUnknownAttempt ?? (generationOfUnknownAttempt = runGeneration + 1);
				var affected = await update();
				if (affected == 0)
				{
					// On a retry, a previous attempt may have committed already: it succeeded if the batch is in
					// the target state with the run generation that attempt produced.
					if (attempt == 1) return false;
					var (state, afterGeneration) = await getStateAndGenerationAsync(batchId, default);
					// Success is claimed only when both the state and the generation match, so a
					// later transition by someone else into the same state is not mistaken for
					// this one.
					return isTargetState(state) && afterGeneration == attemptGeneration;
				}
				// The event is saved in the same transaction as the state update, so a committed
				// transition always has its audit event and a rolled-back one never does.
				entitiesRepository.AddEvent(requestContext.Agent, eventType, EntityTypes.EnrollmentBatch, batchId, await getSubscriptionSpecifierAsync(batchId));
				await dbContext.SaveChangesAsync();
				await transaction.CommitAsync();
				return true;
			}
			catch (Exception ex) when (attempt < 4 && BioEnrollmentBatchFailures.IsRetryableDatabaseError(ex))
			{
				// The failed attempt may leave tracked events behind; clearing them keeps a retry
				// from saving a duplicate event.
				dbContext.ChangeTracker.Clear();
				logger.LogWarning(ex, "{Operation} failed with a retryable database error (attempt {Attempt}); retrying", what, attempt);
				// Linear backoff: 200 ms, 400 ms and 600 ms before attempts two to four; the
				// fourth failure propagates.
				await Task.Delay(TimeSpan.FromMilliseconds(200 * attempt));
			}
			attempt++;
		}
	}

	/// <summary>
	/// Suspends the batch on behalf of the system, in its own transaction, with an event carrying the reason.
	/// </summary>
	private async Task suspendBySystemAsync(Guid batchId, IEnumerable<BioEnrollmentBatchStates> from, string reason)
	{
		await BioEnrollmentBatchFailures.RetryDatabaseAsync(async () =>
		{
			// A retried attempt starts from the rows as read from the database, discarding the objects
			// tracked by the previous attempt.
			dbContext.ChangeTracker.Clear();
			using var transaction = await dbContext.Database.BeginTransactionAsync();
			var suspended = await repository.TrySuspendAsync(batchId, from);
			// The event is written only when this call changed the row; if the batch already left
			// the given states, the transaction commits with no change.
			if (suspended == 1)
			{
				entitiesRepository.AddEvent(null, EventTypes.BatchSuspended,
					EntityTypes.EnrollmentBatch, batchId, await getSubscriptionSpecifierAsync(batchId), reason);
				await dbContext.SaveChangesAsync();
			}
			await transaction.CommitAsync();
			return true;
		}, logger, "Batch suspension", 4);
	}

	/// <summary>
	/// Gets the subscription of the batch, to tie the events created for it.
	/// </summary>
	private async Task<SubscriptionSpecifier> getSubscriptionSpecifierAsync(Guid batchId)
	{
		var subscriptionId = await dbContext.BioEnrollmentBatches
			.AsNoTracking()
			.Where(b => b.Id == batchId)
			.Select(b => b.SubscriptionId)
			.FirstAsync();
		return new SubscriptionSpecifier(subscriptionId);
	}

	/// <summary>
	/// Resuming continues the reading of the file while it is unread, and the dispatch of the lines left otherwise.
	/// </summary>
	private async Task<BioEnrollmentBatchStates> getResumeStateAsync(BioEnrollmentBatch batch)
	{
		// A source blob still set means the file was not fully read, so the run restarts at
		// reading. With no blob, the batch goes to Processing only if entries remain for dispatch;
		// otherwise the resume target is Suspended.
		return !string.IsNullOrEmpty(batch.SourceBlobName)
			? BioEnrollmentBatchStates.Enqueued
			: await repository.HasEntriesHandledByProcessingAsync(batch.Id)
				? BioEnrollmentBatchStates.Processing
				: BioEnrollmentBatchStates.Suspended;
	}

	/// <summary>
	/// Best-effort deletion, on abort, of the upload of a batch whose source is still in the Uploads folder.
	/// </summary>
	private async Task deleteUnimportedUploadAsync(BioEnrollmentBatch batch)
	{
		// Only a source still in Uploads is deleted; once imported elsewhere the blob is no longer
		// the raw upload.
		if (string.IsNullOrEmpty(batch.SourceBlobName)
			|| batch.SourceBlobFolder != BlobStorageFolders.Uploads) return;
		try
		{
			await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.Uploads, batch.SourceBlobName);
			logger.LogInformation("BioEnrollmentBatch {BatchId}: upload {Name} deleted with the abort",
				batch.Id, batch.SourceBlobName);
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "BioEnrollmentBatch {BatchId}: the upload {Name} of the aborted batch could not be deleted",
				batch.Id, batch.SourceBlobName);
		}
	}

	/// <summary>
	/// Reloads the batch from the database, so the response sees the state after the transition.
	/// </summary>
	private async Task<BioEnrollmentBatch> reloadAsync(BioEnrollmentBatch batch)
	{
		var entry = dbContext.Entry(batch);
		// ReloadAsync on a detached entry does not query the database, so the instance is attached
		// first.
		if (entry.State == EntityState.Detached)
		{
			// An instance detached from the context must be attached for the reload to query the database.
			dbContext.Attach(batch);
		}
		await entry.ReloadAsync();
		return batch;
	}

	/// <summary>Guards a user action on a state that does not apply to it.</summary>
	private async Task<ApiException> invalidStateAsync(BioEnrollmentBatch batch, string action,
		IEnumerable<BioEnrollmentBatchStates> allowed, string? allowedDetails = null)
	{
		// The error reports the state as read after the failed attempt, not the possibly stale
		// state the caller held.
		var state = (await reloadAsync(batch)).State;
		return new ApiException(
			ErrorCodesV2.BIO_BATCH_INVALID_STATE,
			$"The batch cannot be {action} in state {state} (allowed: {string.Join(", ", allowed)}{allowedDetails})");
	}

#endregion
#region Process

	/// <summary>
	/// Whether the run budget is spent.
	/// </summary>
	private bool runBudgetSpent => runStopwatch.Elapsed >= runBudget;

	/// <summary>
	/// Whether the run budget is spent and either the dispatch round is done or the current wave was dispatched.
	/// </summary>
	private bool dispatchBudgetSpent => runBudgetSpent
		&& (dispatchRoundDone || Volatile.Read(in dispatchedCount) >= dispatchWave);

	/// <summary>
	/// Gets the current run generation of the batch, retrying on retryable database errors.
	/// </summary>
	public async Task<int?> GetCurrentRunGenerationAsync(Guid batchId, CancellationToken ct = default)
	{
		return await BioEnrollmentBatchFailures.RetryDatabaseAsync(
			() => dbContext.BioEnrollmentBatches
				.AsNoTracking()
				.Where(b => b.Id == batchId)
				.Select(b => b.RunGeneration)
				.FirstOrDefaultAsync(ct), logger, "Batch run generation query", 4, ct);
	}

	/// <summary>
	/// Resets the consecutive run failures of the batch.
	/// </summary>
	private async Task clearRunFailuresAsync(BioEnrollmentBatch batch)
	{
		// The write is skipped when there is nothing to reset, sparing a database round trip.
		if (batch.ConsecutiveRunFailures > 0)
		{
			batch.ConsecutiveRunFailures = 0;
			// The write succeeds only if the batch is still in the state read here; otherwise
			// another actor changed it and the run must stop.
			if (!await tryWriteStateAsync(batch, [batch.State]))
			{
				throw new BioEnrollmentBatchStateChangedException(batch.Id);
			}
		}
	}

#endregion
#region Manage

	/// <summary>
	/// Creates a batch from an upload (the file is uploaded beforehand, possibly in segments.)
	/// </summary>
	public async Task<CreateBioEnrollmentBatchResponse> CreateAsync(CreateBioEnrollmentBatchRequest request)
	{
		requestContext.EnsureNormalSubscriptionSpecified();
		var upload = uploadService.ReadCompletedTicket(request.UploadTicket);
		// An upload must never back two batches. The unique index over the upload blob is the race-proof
		// form of the same check.
		if (await dbContext.BioEnrollmentBatches.AnyAsync(b => b.UploadBlobName == upload.BlobName))
		{
			throw BioEnrollmentBatchUploadService.UploadAlreadyUsed();
		}
		var batch = NewBatch(upload, request);
		await repository.AddAsync(batch);
		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.BatchCreated, batch);
		try
		{
			await dbContext.SaveChangesAsync();
		}
		catch (DbUpdateException ex) when (ex.IsUniqueViolationSqlException())
		{
			// Another batch read the same upload concurrently, between the check above and this insert.
			throw BioEnrollmentBatchUploadService.UploadAlreadyUsed(ex);
		}
		try
		{
			// Enqueued only after the save, so the job never sees a batch that is not in the
			// database.
			jobScheduler.Enqueue(batch.Id, batch.RunGeneration);
		}
		catch (Exception ex)
		{
			// An enqueued batch with no job would run nowhere: suspend it.
			logger.LogError(ex, "BioEnrollmentBatch {BatchId}: the run of the new batch could not be enqueued; suspending it", batch.Id);
			try
			{
				// Only a batch still Enqueued is suspended, leaving it untouched if a run or user
				// already moved it.
				await suspendBySystemAsync(batch.Id, [BioEnrollmentBatchStates.Enqueued],
					"the run of the new batch could not be enqueued");
			}
			catch (Exception failure)
			{
				logger.LogError(failure, "BioEnrollmentBatch {BatchId}: the new batch could not be suspended either", batch.Id);
				// Rethrown only when suspension also fails, since then the batch is Enqueued with
				// no job; after a successful suspension the batch is created and its id is
				// returned.
				throw;
			}
		}
		return new CreateBioEnrollmentBatchResponse { BatchId = batch.Id };
	}

	public BioEnrollmentBatch NewBatch(BioEnrollmentBatchUploadTicket upload, CreateBioEnrollmentBatchRequest request)
	{
		return new BioEnrollmentBatch
		{
			Id = combProvider.Create(),
			CreatedById = requestContext.Agent.Id,
			DateCreated = timeProvider.Now,
			SubscriptionId = requestContext.RequestSubscriptionDbId.Value,
			State = BioEnrollmentBatchStates.Enqueued,
			FileLength = upload.FileLength,
			FileName = upload.FileName,
			DeclaredFileDigest = request.DeclaredFileDigest,
			SourceBlobFolder = BlobStorageFolders.Uploads,
			SourceBlobName = upload.BlobName.ToString(),
			SourceUploadTicket = upload.BlobTicket,
			SourceSegmentCount = upload.SegmentCount,
			UploadBlobName = upload.BlobName,
			OverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled,
		};
	}

	public async Task<BioEnrollmentBatch> PauseAsync(BioEnrollmentBatch batch)
	{
		if (!await tryUserTransitionAsync(batch.Id, EventTypes.BatchPaused,
			() => repository.TrySuspendAsync(batch.Id, PausableStates), state => state == BioEnrollmentBatchStates.Suspended, "Batch pause"))
		{
			throw await invalidStateAsync(batch, "paused", PausableStates);
		}
		logger.LogInformation("BioEnrollmentBatch {BatchId} paused by agent {AgentId}", batch.Id, requestContext.Agent?.Id);
		return await reloadAsync(batch);
	}

	public async Task<BioEnrollmentBatch> ResumeAsync(BioEnrollmentBatch batch)
	{
		// Enqueued when the file was still being read, Processing otherwise.
		var resumeState = await getResumeStateAsync(batch);
		int reopened = 0;
		if (!await tryUserTransitionAsync(batch.Id, EventTypes.BatchResumed, async () =>
		{
			var affected = await repository.TryResumeAsync(batch.Id, resumeState);
			// Zero passes through so tryUserTransitionAsync can treat it as not applicable;
			// reopening runs only when the resume applied, in the same transaction.
			if (affected == 0) return 0;
			// Entries that gave up after temporary errors are reopened with the resume.
			reopened = await repository.ReopenExhaustedEntriesAsync(batch.Id);
			return 1;
		}, state => state == resumeState, "Batch resume"))
		{
			throw await invalidStateAsync(batch, "resumed", [BioEnrollmentBatchStates.Suspended, BioEnrollmentBatchStates.Completed],
				" (a completed batch only with entries that gave up after temporary errors)");
		}
		// The run is enqueued with the current run generation.
		var runGeneration = await repository.GetRunGenerationAsync(batch.Id);
		try
		{
			jobScheduler.Enqueue(batch.Id, runGeneration);
		}
		catch (Exception ex)
		{
			// The batch is suspended again rather than left with no job; the caller may retry the request.
			logger.LogError(ex, "BioEnrollmentBatch {BatchId}: the run of the resumed batch could not be enqueued; suspending it again", batch.Id);
			try
			{
				// Suspends only if the batch is still in the state this resume set, so a
				// transition made meanwhile is not undone.
				await suspendBySystemAsync(batch.Id, [resumeState], "the run of the resumed batch could not be enqueued");
			}
			catch (Exception failure)
			{
				logger.LogError(failure, "BioEnrollmentBatch {BatchId}: the resumed batch could not be suspended again; it has no run", batch.Id);
			}
			// The enqueue failure is rethrown whether or not the suspension worked, so the caller
			// sees the resume failed.
			throw;
		}
		logger.LogInformation("BioEnrollmentBatch {BatchId} resumed by agent {AgentId} ({State}, {Reopened} exhausted entries reopened)",
			batch.Id, requestContext.Agent?.Id, resumeState, reopened);
		return await reloadAsync(batch);
	}

	public async Task<BioEnrollmentBatch> AbortAsync(BioEnrollmentBatch batch)
	{
		// Taken once, so every retried attempt records the same abort time.
		var now = timeProvider.Now;
		if (!await tryUserTransitionAsync(batch.Id, EventTypes.BatchAborted,
			() => repository.TryAbortAsync(batch.Id, AbortableStates, BioEnrollmentBatchAbortReasons.UserRequested, now),
			state => state == BioEnrollmentBatchStates.Aborted, "Batch abort"))
		{
			throw await invalidStateAsync(batch, "aborted", AbortableStates);
		}
		logger.LogInformation("BioEnrollmentBatch {BatchId} aborted by agent {AgentId}", batch.Id, requestContext.Agent?.Id);
		// A run is enqueued right away, which fails the pending entries of the aborted batch.
		try
		{
			jobScheduler.Enqueue(batch.Id, await repository.GetRunGenerationAsync(batch.Id));
		}
		catch (Exception ex)
		{
			// The abort is committed already: the pending entries are failed here directly.
			logger.LogError(ex, "BioEnrollmentBatch {BatchId}: the run of the aborted batch could not be enqueued; failing its pending entries now", batch.Id);
			try
			{
				// No cancellation token: this runs within the request after the abort committed,
				// with no run to hand it to.
				await FailPendingEntriesOfAbortedBatchAsync(batch.Id, default);
			}
			catch (Exception failure)
			{
				logger.LogError(failure, "BioEnrollmentBatch {BatchId}: the pending entries of the aborted batch could not be failed; the next run of the batch fails them", batch.Id);
			}
		}
		// Runs after the abort committed, so the blob is deleted only for a batch that can no
		// longer read it.
		await deleteUnimportedUploadAsync(batch);
		return await reloadAsync(batch);
	}

	/// <summary>
	/// Gets the time until which the processing of the batch is paused, according to the run policy.
	/// </summary>
	public DateTimeOffset? GetPausedUntil(BioEnrollmentBatch batch)
	{
		return BioEnrollmentBatchRunPolicy.GetPausedUntil(bioConfig.Value.EnrollmentBatch, batch, timeProvider.Now);
	}

#endregion
}
