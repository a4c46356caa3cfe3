/*
 * Accepts a ZIP of face images for batch biometric enrollment, stores it encrypted in blob
 * storage, saves a batch row and queues a job by batch id. ProcessAsync then moves the batch
 * through Enqueued, Loading, Processing and Completed, saving the state at each step so that a
 * cancelled run resumes where it stopped. Loading decrypts the archive to a temp file, checks its
 * digest and length against the stored values, and bulk-inserts one entry row per file, concluding
 * invalid files at once with a failure record. Processing pages through the entries not processed
 * yet, finds each file in the archive by the SHA-256 digest of its path and enrolls the subject
 * named by the file. The DbContext change tracker is cleared between bulks and pages, and a
 * configured delay follows each one to spread database load.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using EFCore.BulkExtensions;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using HeyRed.Mime;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Bio;

public partial class BioEnrollmentBatchService(
	ILogger<BioEnrollmentBatchService> logger,
	RT.Comb.ICombProvider combProvider,
	Abstractions.ITimeProvider timeProvider,
	IOptions<BioConfig> bioConfig,
	FileResolver fileResolver,
	AppDbContext dbContext,
	BlobStorage blobStorage,
	BioIdentityVerificationService identityService,
	BioEnrollmentBatchesRepository repository,
	BioEnrollmentService enrollmentService,
	BioSubjectsService bioSubjectsService,
	EncryptedStreamService encryptedStreamService,
	TempFileProvider tempFileProvider,
	RequestContext requestContext,
	EntitiesRepository entitiesRepository
)
{
	/// <summary>
	/// Throws an ApiException with BioEnrollmentBatchNotFound when the repository returns null, so
	/// callers never receive null.
	/// </summary>
	public async Task<BioEnrollmentBatch> GetRequiredByIdAsync(Guid id)
	{
		return await repository.GetByIdAsync(id) ??
			throw new ApiException(ErrorCodesV2.BioEnrollmentBatchNotFound, $"BioEnrollmentBatch not found: {id}");
	}

	/// <summary>
	/// Validates the upload, copies it encrypted to blob storage under the new batch id, deletes
	/// the source, then saves the batch with its creation event and enqueues the job.
	/// </summary>
	public async Task<CreateBioEnrollmentBatchResponse> CreateAsync(
		CreateBioEnrollmentBatchRequest request
	)
	{
		requestContext.EnsureNormalSubscriptionSpecified();

		// Runs before the checks below, which read the file's MimeType and Name.
		await fileResolver.FillInfoAsync(request.File);

		// Both common ZIP MIME types are accepted; any other type is rejected before anything is
		// stored.
		if (request.File.MimeType != "application/zip" && request.File.MimeType != "application/x-zip-compressed")
			throw new ApiException(ErrorCodesV2.BioEnrollmentBatchNotZip, "Batch enrollment only supports ZIP files. (MimeType: application/zip)");

		// A null or empty name passes; only names longer than 200 characters are rejected.
		if (
			!string.IsNullOrEmpty(request.File.Name) &&
			request.File.Name.Length > 200
		)
			throw new ApiException(ErrorCodesV2.BioEnrollmentBatchNameTooLong, $"File name is too long. Max length: {200}");

		// The batch starts Enqueued; FileLength from the request is overwritten below by the
		// length the copy reports.
		var batch = new BioEnrollmentBatch
		{
			Id = combProvider.Create(),
			CreatedById = requestContext.Agent!.Id,
			DateCreated = timeProvider.Now,
			SubscriptionId = requestContext.RequestSubscriptionDbId!.Value,
			State = BioEnrollmentBatchStates.Enqueued,
			FileLength = request.File.Length,
			FileName = request.File.Name,
			OverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled,
			CheckLiveness2d = request.CheckLiveness2d
		};

		using (var fileStream = await fileResolver.OpenReadAsync(request.File))
		using (
			var toStream = await blobStorage.OpenWriteAsync(
				BlobStorageFolders.BioEnrollmentBatches,
				batch.Id.ToString()
			)
		)
		{
			(batch.FileDigest, batch.FileLength) = await encryptedStreamService.CopyToEncryptedStreamAsync(
				fileStream,
				dest: toStream
			);
		}

		await fileResolver.DeleteAsync(request.File);

		await repository.AddAsync(batch);

		entitiesRepository.AddEvent<BioEnrollmentBatch>(requestContext.Agent!, EventTypes.BioEnrollmentBatchCreated, batch);

		// One SaveChanges persists the batch and its creation event together.
		await dbContext.SaveChangesAsync();

		// Enqueued only after the row is saved, so the job can load the batch by id.
		Jobs.BioEnrollmentBatchJob.Enqueue(batch.Id);

		return new CreateBioEnrollmentBatchResponse { BatchId = batch.Id };
	}

	/// <summary>
	/// Returns Ended true at once for a batch already final or with DateEnded set; otherwise
	/// reports whether this run brought the batch to a final state, which is false after a
	/// cancellation.
	/// </summary>
	public async Task<BioEnrollmentBatchProcessingResult> ProcessAsync(
		Guid batchId,
		CancellationToken ct = default
	)
	{
		var batch = await repository.GetByIdAsync(batchId) ??
			throw new InvalidOperationException($"{nameof(BioEnrollmentBatch)} not found: {batchId}");

		if (batch.State.IsFinal() || batch.DateEnded != null)
			return new BioEnrollmentBatchProcessingResult(Ended: true);

		// Downstream services act within the batch's subscription and as the agent who created it,
		// not as the caller of the job.
		requestContext.OverrideRequestSubscription(batch.SubscriptionId);
		await requestContext.OverrideRequestAgentAsync(batch.CreatedById);

		if (batch.State == BioEnrollmentBatchStates.Enqueued)
		{
			// The Loading state is saved before any work, so a rerun goes straight to loading.
			await updateBatchStateAsync(batch, BioEnrollmentBatchStates.Loading);
		}

		try
		{
			// The archive owns the temp file stream (leaveOpen false), and both are disposed when
			// the try block ends.
			using var tempFile = await loadAsTempFileAsync(batch, ct);
			using var archive = new ZipArchive(
				tempFile.Stream,
				ZipArchiveMode.Read,
				leaveOpen: false
			);

			// Only loadEntriesAsync moves Loading to Processing, so a single run can load and then
			// process.
			if (batch.State == BioEnrollmentBatchStates.Loading)
			{
				await loadEntriesAsync(batch, archive, ct);
			}

			// there were entries left from a previous run, possibly the batch was cancelled and needs to be resumed
			if (batch.Entries?.Count > 0)
			{
				logger.LogInformation("Resuming BioEnrollmentBatch {BatchId} with {EntryCount} entries from a previous run.", batch.Id, batch.Entries.Count);
			}

			if (batch.State == BioEnrollmentBatchStates.Processing)
			{
				await processEntriesAsync(batch, archive, ct);
			}
		}
		catch (OperationCanceledException ex)
		{
			// Cancellation is logged, not rethrown; the saved Loading or Processing state lets the
			// next call resume. Other exceptions propagate to the caller.
			logger.LogInformation(ex, "Processing of BioEnrollmentBatch {BatchId} was cancelled.", batch.Id);
		}

		return new BioEnrollmentBatchProcessingResult(Ended: batch.State.IsFinal());
	}

	/// <summary>
	/// Decrypts the blob into a temp file while computing its SHA-256 digest and length. An empty
	/// stored digest or a zero stored length is filled in and saved; any mismatch throws. The
	/// caller owns the returned temp file.
	/// </summary>
	private async Task<TempFileReference> loadAsTempFileAsync(
		BioEnrollmentBatch batch,
		CancellationToken ct
	)
	{
		var tempFile = tempFileProvider.Create();

		try
		{
			var changed = false;

			using (
				var protectedStream = await blobStorage.OpenReadAsync(
					BlobStorageFolders.BioEnrollmentBatches,
					batch.Id.ToString()
				)
			)
			{
				using var blobStream = await encryptedStreamService.ReadFromEncryptedStreamAsync(
					protectedStream
				);

				var (digest, length) = await BlobUtil.CopyToAndComputeDigestAsync(
					blobStream,
					tempFile.Stream,
					HashAlgorithmName.SHA256
				);
				// Rewinds so that ZipArchive reads from the start of the copied data.
				tempFile.Rewind();

				// For example, an empty FileDigest is replaced by the computed one, while a stored
				// digest that differs throws.
				if (string.IsNullOrEmpty(batch.FileDigest))
				{
					changed = true;
					batch.FileDigest = digest;
				}
				else if (batch.FileDigest != digest)
				{
					throw new InvalidOperationException("Corrupted file detected (ZipDigestSha256 mismatch)");
				}

				if (batch.FileLength == 0)
				{
					changed = true;
					batch.FileLength = length;
				}
				else if (batch.FileLength != length)
				{
					throw new InvalidOperationException("Corrupted file detected (ZipLength mismatch)");
				}
			}

			if (changed)
			{
				await dbContext.SaveChangesAsync(ct);
			}
		}
		catch (Exception)
		{
			// Disposed only on failure; on success ownership passes to the caller.
			tempFile.Dispose();
			throw;
		}

		return tempFile;
	}

	/// <summary>
	/// Creates one entry row per file in the archive and validates each one up front. Paths saved
	/// by an earlier interrupted run are skipped, so loading can resume.
	/// </summary>
	private async Task loadEntriesAsync(BioEnrollmentBatch batch, ZipArchive archive, CancellationToken ct)
	{
		var sub = await requestContext.GetSubscriptionAsync();
		var entries = new List<BioEnrollmentBatchEntry>();

		// FORCED DETACH: Clears all cached entries to free up RAM from previous batches processed by this DbContext instance.
		dbContext.ChangeTracker.Clear();

		// Digests of paths already inserted for this batch; matching files are skipped so a rerun
		// inserts no duplicates.
		var existingPaths = await repository.FetchExistingPathsAsync(batch.Id, ct);

		var insertBulkSize = bioConfig.Value.EnrollmentBatch.EntriesInsertBulkSize;

		foreach (var zipEntry in archive.Entries)
		{
			// only add non-directory zip entries (empty names represent directories)
			var isFile = !string.IsNullOrEmpty(zipEntry.Name);

			// Hashes the full, uncropped path, so two long paths that share their first 256
			// characters still get different digests.
			var pathDigest = Util.ComputeSha256Digest(Encoding.UTF8.GetBytes(zipEntry.FullName));

			// skip entry if it was already inserted in a previous run
			if (isFile && existingPaths.Contains(pathDigest))
			{
				continue;
			}

			// Flushes when the buffer reaches the bulk size, or on cancellation so that built rows
			// are saved before the delay throws. With a bulk size of 500, the 501st file first
			// flushes the 500 already buffered.
			if (entries.Count >= insertBulkSize || ct.IsCancellationRequested)
			{
				await insertEntriesThenClearAsync(entries);
				await waitToAliviateDatabasePressure(ct);
			}

			if (isFile)
			{
				var entry = new BioEnrollmentBatchEntry
				{
					Id = combProvider.Create(),
					BatchId = batch.Id,
					Length = zipEntry.Length,
					DateModified = zipEntry.LastWriteTime,
					Path = zipEntry.FullName.Crop(256),
					PathDigest = pathDigest,
					ContentType = MimeTypesMap.GetMimeType(zipEntry.Name)?.Crop(256),
				};

				// Checks run in order: path length, identifier extraction, identifier length, then
				// content type and file size; the first failing check sets the failure.
				if (zipEntry.FullName.Length > 1024)
				{
					logger.LogWarning(
						"Found invalid entry in batch {BioEnrollmentBatchId}: path length exceeds {PathMaxLength} characters ({EntryFullName})",
						batch.Id, 1024, zipEntry.FullName
					);
					entry.Failure = createEntryFailure(entry.Id, BioEnrollmentBatchEntryFailures.PathTooLong, details: $"Path is too long: '{zipEntry.FullName}'");
				}
				else if (!tryGetNormalizedIdentifier(sub, zipEntry.Name, out var normalizedIdentifier))
				{
					entry.Failure = createEntryFailure(entry.Id, BioEnrollmentBatchEntryFailures.SubjectIdentifierExtractionFailed, details: $"Can't extract valid SubjectIdenfier from file name: {zipEntry.Name}");
				}
				else if (normalizedIdentifier!.Length > Constants.BioSubjectIdentifierMaxLength)
				{
					logger.LogWarning(
						"Found invalid entry in batch {BioEnrollmentBatchId}: identifier length exceeds {SubjectIdentifierMaxLength} characters ({SubjectIdentifier})",
						batch.Id, Constants.BioSubjectIdentifierMaxLength, normalizedIdentifier
					);
					entry.Failure = createEntryFailure(entry.Id, BioEnrollmentBatchEntryFailures.SubjectIdentifierTooLong, details: $"SubjectIdentifier is too long: '{normalizedIdentifier}'");
				}
				else
				{

					entry.SubjectIdentifier = normalizedIdentifier;

					// ensure the content type is supported
					if (!SupportedContentTypes.Contains(entry.ContentType!))
					{
						entry.Failure = createEntryFailure(entry.Id, BioEnrollmentBatchEntryFailures.UnsupportedContentType);
					}
					else if (zipEntry.Length > bioConfig.Value.EnrollmentBatch.EntryMaxLength)
					{
						entry.Failure = createEntryFailure(entry.Id, BioEnrollmentBatchEntryFailures.FileTooLarge, details: $"File too large: {zipEntry.Length} bytes. Limit: {bioConfig.Value.EnrollmentBatch.EntryMaxLength}");
					}
				}

				// Failed entries get a processing date now, so they are concluded at load time
				// rather than enrolled later.
				if (entry.Failure != null)
				{
					// Mark entry as concluded with failure
					entry.DateProcessed = timeProvider.Now;
				}

				entries.Add(entry);
			}
		}

		// Inserts the remainder of the last, possibly partial, bulk.
		await insertEntriesThenClearAsync(entries);

		if (identityService.IsExternalIdentityVerificationEnabledFor(sub))
		{
			await dbContext.BioEnrollmentBatchEntries
				.Where(e => e.BatchId == batch.Id && e.DateProcessedUtc == default)
				.CountAsync(ct);
		}

		// Processing is saved only after every row is inserted; if the run stops earlier, the
		// batch stays in Loading and the next run skips the saved paths.
		await updateBatchStateAsync(batch, BioEnrollmentBatchStates.Processing);
		await waitToAliviateDatabasePressure(ct);
	}

	/// <summary>
	/// Entries and their failure rows are inserted in one transaction, so neither is saved without
	/// the other. An empty list is a no-op. Clearing the tracker and the list lets the caller reuse
	/// the buffer.
	/// </summary>
	private async Task insertEntriesThenClearAsync(List<BioEnrollmentBatchEntry> entries)
	{
		if (entries.Count == 0)
		{
			return;
		}

		using var transaction = await dbContext.Database.BeginTransactionAsync();
		await dbContext.BulkInsertAsync(entries);
		await dbContext.BulkInsertAsync(
			entries.FindAll(e => e.Failure != null).ConvertAll(e => e.Failure!)
		);
		await transaction.CommitAsync();

		dbContext.ChangeTracker.Clear();
		entries.Clear();
	}

	/// <summary>
	/// Waits the configured cooldown; a cancelled token ends the wait with an
	/// OperationCanceledException.
	/// </summary>
	private Task waitToAliviateDatabasePressure(CancellationToken ct)
	{
		return Task.Delay(bioConfig.Value.EnrollmentBatch.DatabaseCooldownTime, ct);
	}

	/// <summary>
	/// Attach marks the whole batch as modified, which is needed because ChangeTracker.Clear in the
	/// load and process steps detaches it.
	/// </summary>
	private async Task updateBatchStateAsync(
		BioEnrollmentBatch batch,
		BioEnrollmentBatchStates newState
	)
	{
		batch.State = newState;
		dbContext.Attach(batch).State = EntityState.Modified;
		await dbContext.SaveChangesAsync();
	}

	/// <summary>
	/// An explicit failure wins; otherwise it is mapped from the ApiException error code. Details
	/// fall back to the exception message cropped to 1024 characters. For example, an ApiException
	/// with BioSessionAlreadyEnrolled and no explicit failure gives
	/// SubjectIdentifierAlreadyEnrolled, and a non-API exception gives UnknownError with a null
	/// ErrorCode.
	/// </summary>
	private BioEnrollmentBatchEntryFailure createEntryFailure(Guid entryId, BioEnrollmentBatchEntryFailures? failure = null, Exception? fromException = null, string? details = null)
	{
		var apiException = fromException as ApiException;
		return new()
		{
			EntryId = entryId,
			Failure = failure ?? getEntryFailureFromErrorCode(apiException?.ErrorCode),
			ErrorCode = apiException?.ErrorCode,
			Details = details ?? fromException?.Message?.Crop(1024),
		};
	}

	private BioEnrollmentBatchEntryFailures getEntryFailureFromErrorCode(ErrorCodesV2? errorCode)
	{
		return errorCode switch
		{
			ErrorCodesV2.BioSessionAlreadyEnrolled => BioEnrollmentBatchEntryFailures.SubjectIdentifierAlreadyEnrolled,
			_ => BioEnrollmentBatchEntryFailures.UnknownError
		};
	}

	/// <summary>
	/// Enrolls with the batch's override flag and with external identity verification off. It
	/// records the enrollment and date and marks an unsuccessful result as EnrollmentFailed;
	/// exceptions propagate to processEntriesAsync.
	/// </summary>
	private async Task processEntryAsync(
		BioEnrollmentBatch batch,
		BioEnrollmentBatchEntry entry,
		byte[] content
	)
	{
		var enrollment = await enrollmentService.EnrollSubject2dAsync(
			new BioEnrollmentRequest
			{
				SubjectIdentifier = entry.SubjectIdentifier!,
				DangerousOverrideIfAlreadyEnrolled = batch.OverrideIfAlreadyEnrolled,
				FaceImage = new() { Content = content, ContentType = entry.ContentType! },
				VerifyFaceIdentityExternally = false,
			},
			false
		);

		entry.Enrollment = enrollment;
		entry.DateProcessed = timeProvider.Now;

		if (!enrollment.Success)
		{
			entry.Failure = createEntryFailure(
				entry.Id,
				BioEnrollmentBatchEntryFailures.EnrollmentFailed
			);
		}

		await dbContext.SaveChangesAsync();
	}

	/// <summary>
	/// Enrolls the entries not processed yet, one page at a time, reading each one's file from the
	/// archive; an entry whose enrollment throws is concluded with a failure from the exception.
	/// The batch is completed when no entry is left.
	/// </summary>
	private async Task processEntriesAsync(BioEnrollmentBatch batch, ZipArchive archive, CancellationToken ct)
	{
		// Paths longer than the column are cropped, so the archive entries are found by path digest.
		var zipEntries = archive.Entries
			.Where(z => !string.IsNullOrEmpty(z.Name))
			.GroupBy(z => Util.ComputeSha256Digest(Encoding.UTF8.GetBytes(z.FullName)))
			.ToDictionary(g => g.Key, g => g.First());
		// Clamped to at least 1; with Take(0) the first page would be empty and the loop would end
		// at once.
		var pageSize = Math.Max(1, bioConfig.Value.EnrollmentBatch.EntriesInsertBulkSize);
		// Ends only when the query returns no entry left to process.
		while (true)
		{
			ct.ThrowIfCancellationRequested();
			// Clearing the tracker before each page keeps memory flat.
			dbContext.ChangeTracker.Clear();
			var page = await dbContext.BioEnrollmentBatchEntries
				.Where(e => e.BatchId == batch.Id && e.DateProcessedUtc == default)
				.OrderBy(e => e.Id)
				.Take(pageSize)
				.ToListAsync(ct);
			if (page.Count == 0)
			{
				break;
			}
			foreach (var entry in page)
			{
				ct.ThrowIfCancellationRequested();
				try
				{
					// A missing archive entry throws into the catch below and is recorded as that
					// entry's failure instead of stopping the batch.
					if (!zipEntries.TryGetValue(entry.PathDigest, out var zipEntry))
					{
						throw new InvalidOperationException($"Entry not found in the batch file: {entry.Path}");
					}
					await processEntryAsync(batch, entry, await readZipEntryBytesAsync(zipEntry));
				}
				catch (Exception ex) when (ex is not OperationCanceledException)
				{
					logger.LogWarning(ex, "Entry {EntryId} of batch {BioEnrollmentBatchId} failed", entry.Id, batch.Id);
					// No explicit failure is passed, so ApiException codes are mapped and other
					// exceptions become UnknownError; cancellation is excluded from the catch so
					// it stops the run.
					entry.Failure = createEntryFailure(entry.Id, fromException: ex);
					entry.DateProcessed = timeProvider.Now;
					await dbContext.SaveChangesAsync();
				}
			}
			await waitToAliviateDatabasePressure(ct);
		}
		// DateEnded and Completed are saved together, so later calls to ProcessAsync return Ended
		// at once.
		batch.DateEnded = timeProvider.Now;
		await updateBatchStateAsync(batch, BioEnrollmentBatchStates.Completed);
	}

	// Helper method to read bytes
	private static async Task<byte[]> readZipEntryBytesAsync(ZipArchiveEntry entry)
	{
		// Reads the whole entry into memory.
		using (var entryStream = entry.Open())
		using (var ms = new MemoryStream())
		{
			await entryStream.CopyToAsync(ms);
			return ms.ToArray();
		}
	}

	/// <summary>
	/// Takes the file name without its extension and normalizes it for the subscription; any
	/// exception returns false with a debug log instead of propagating.
	/// </summary>
	private bool tryGetNormalizedIdentifier(Subscription sub, string entryName, out string? identifier)
	{
		try
		{
			// normalize, ie from "3065_FO001.jpg" the identifier is "3065"
			identifier = bioSubjectsService.NormalizeSubjectIdentifier(sub, Path.GetFileNameWithoutExtension(entryName));
			return true;
		}
		catch (Exception ex)
		{
			identifier = null;
			logger.LogDebug(
				ex,
				"Failed to extract normalized subject identifier from entry name '{EntryName}' for subscription {SubscriptionId}",
				entryName,
				sub.Id
			);
			return false;
		}
	}

	/// <summary>
	/// Runs three separate queries, so while processing is running the counts may reflect slightly
	/// different moments.
	/// </summary>
	public async Task<BioEnrollmentBatchEntryCountsModel> GetEntriesCountAsync(Guid batchId)
	{
		var query = dbContext.BioEnrollmentBatchEntries
			.Where(e => e.BatchId == batchId);

		var model = new BioEnrollmentBatchEntryCountsModel
		{
			Total = await query.CountAsync(),
			Processed = await query
				.Where(e => e.DateProcessedUtc != default)
				.CountAsync(),
			Successful = await query.CountAsync(e =>
				e.Enrollment != null &&
				e.Enrollment.Success
			),
		};

		return model;
	}

	public async Task EnqueueCsvReportGenerationAsync(BioEnrollmentBatch batch)
	{
		// Allows one report job per batch at a time; the job id is stored on the batch below.
		if (batch.CsvReportJobId != null)
			throw new ApiException(ErrorCodesV2.ReportAlreadyBeingGenerated, "There is already a report being generated");

		batch.CsvReportJobId = BioEnrollmentBatchCsvJob.Enqueue(batch.Id);

		await dbContext.SaveChangesAsync();
	}

	public async Task<Stream> OpenCsvReportStreamAsync(Guid blobId)
	{
		// Opens a report blob from the reports folder by blob id; the caller disposes the stream.
		return await blobStorage.OpenReadAsync(BlobStorageFolders.BioEnrollmentBatchReports, blobId);
	}

	/// <summary>
	/// The only content types accepted during loading.
	/// </summary>
	private readonly static List<string> SupportedContentTypes = [
		"image/jpeg",
		"image/png"
	];
}
