/*
 * Verifies that each document with a last signature still has that signature's file in the signed
 * files blob folder. RunAsync pages through documents by id and records each missing file as an
 * error. After every batch it writes the error list and then the progress state to JSON blobs.
 * GetOrCreateStateAsync and getErrorsAsync read those blobs back, ResetStateAsync empties them,
 * and OpenErrorReportStreamAsync renders the stored errors for download.
 */
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Checks that every signed document still has its signed file in blob storage. The state and the
/// errors found are kept as blobs in the diagnostic check states folder, so a run interrupted by a
/// restart resumes after the last processed document.
/// </summary>
public class DocumentIntegrityCheckService
{
	private const string StateBlobName = "document-integrity-check";
	private const string ErrorsBlobName = "document-integrity-check-errors";
	/// <summary>
	/// Documents fetched per query. Progress is saved once per batch, so an interruption mid-batch
	/// makes the next run redo at most these 100 documents.
	/// </summary>
	private const int BatchSize = 100;

	private readonly AppDbContext dbContext;
	private readonly BlobStorage blobStorage;
	private readonly ITimeProvider timeProvider;

	public DocumentIntegrityCheckService(AppDbContext dbContext, BlobStorage blobStorage, ITimeProvider timeProvider)
	{
		this.dbContext = dbContext;
		this.blobStorage = blobStorage;
		this.timeProvider = timeProvider;
	}

	/// <summary>Drops the errors of any previous run and sets the state back to not started.</summary>
	public async Task ResetStateAsync()
	{
		await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, ErrorsBlobName, new List<DocumentIntegrityError>());
		await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, StateBlobName, new DocumentIntegrityCheckState { Status = DiagnosticCheckStatus.NotStarted });
	}

	public async Task<DocumentIntegrityCheckState> GetOrCreateStateAsync()
	{
		if (await blobStorage.ExistsAsync(BlobStorageFolders.DiagnosticCheckStates, StateBlobName))
		{
			// The stored state is returned whatever its status, including Running left behind by
			// an interrupted run.
			return await blobStorage.GetJsonAsAsync<DocumentIntegrityCheckState>(BlobStorageFolders.DiagnosticCheckStates, StateBlobName);
		}
		var state = new DocumentIntegrityCheckState { Status = DiagnosticCheckStatus.NotStarted };
		await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, StateBlobName, state);
		return state;
	}

	/// <summary>The errors found so far as CSV, one line per document.</summary>
	public async Task<Stream> OpenErrorReportStreamAsync()
	{
		var errors = await getErrorsAsync();
		var csv = new StringBuilder("DocumentId,LastSignatureId,SubscriptionId,DateCreatedUtc,FailedChecks\n");
		foreach (var e in errors)
		{
			// Dates use the round-trip "O" format, and FailedChecks is quoted so that a value
			// containing commas stays in one CSV field.
			csv.Append($"{e.DocumentId},{e.LastSignatureId},{e.SubscriptionId},{e.DateCreatedUtc:O},\"{e.FailedChecks}\"\n");
		}
		return new MemoryStream(Encoding.UTF8.GetBytes(csv.ToString()));
	}

	/// <summary>
	/// Walks the signed documents in id order from where the last run stopped, saving the state
	/// after each batch.
	/// </summary>
	public async Task RunAsync(CancellationToken cancellationToken)
	{
		var state = await GetOrCreateStateAsync();
		// A completed run stays completed; ResetStateAsync must be called before the documents can
		// be checked again.
		if (state.Status == DiagnosticCheckStatus.Completed)
		{
			return;
		}
		var errors = await getErrorsAsync();
		state.Status = DiagnosticCheckStatus.Running;
		// ??= keeps the first start time when a run resumes after an interruption.
		state.StartedAt ??= timeProvider.Now;

		while (true)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var lastId = state.LastProcessedDocumentId;
			// Keyset paging: with lastId null the walk starts at the lowest id, otherwise just
			// after the last processed one. The ordering and the filter both use the id, so no
			// document is skipped between pages.
			var batch = await dbContext.Documents.AsNoTracking()
				.Where(d => d.LastSignatureId != null && (lastId == null || d.Id.CompareTo(lastId.Value) > 0))
				.OrderBy(d => d.Id)
				.Take(BatchSize)
				.Select(d => new { d.Id, d.LastSignatureId, d.SubscriptionId })
				.ToListAsync(cancellationToken);
			if (batch.Count == 0)
			{
				break;
			}
			foreach (var document in batch)
			{
				// The blob is named by the last signature id in its default dashed Guid form.
				if (!await blobStorage.ExistsAsync(BlobStorageFolders.SignedFiles, document.LastSignatureId.Value.ToString()))
				{
					errors.Add(new DocumentIntegrityError
					{
						DocumentId = document.Id,
						LastSignatureId = document.LastSignatureId.Value,
						SubscriptionId = document.SubscriptionId,
						DateCreatedUtc = timeProvider.Now,
						FailedChecks = DocumentIntegrityChecks.SignedFileBlobExists,
					});
				}
				state.ProcessedCount++;
				state.LastProcessedDocumentId = document.Id;
			}
			state.ErrorCount = errors.Count;
			state.LastUpdatedAt = timeProvider.Now;
			// The errors are written before the state, so the saved cursor never points past
			// errors that were not stored.
			await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, ErrorsBlobName, errors);
			await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, StateBlobName, state);
		}

		// Reached only when a query returns no more documents. Cancellation throws out of the loop
		// instead, leaving the status as Running.
		state.Status = DiagnosticCheckStatus.Completed;
		state.CompletedAt = timeProvider.Now;
		state.LastUpdatedAt = state.CompletedAt;
		await blobStorage.PutAsJsonAsync(BlobStorageFolders.DiagnosticCheckStates, StateBlobName, state);
	}

	private async Task<List<DocumentIntegrityError>> getErrorsAsync()
	{
		// A missing blob, or one holding JSON null, both give an empty list.
		return await blobStorage.ExistsAsync(BlobStorageFolders.DiagnosticCheckStates, ErrorsBlobName)
			? await blobStorage.GetJsonAsAsync<List<DocumentIntegrityError>>(BlobStorageFolders.DiagnosticCheckStates, ErrorsBlobName) ?? new List<DocumentIntegrityError>()
			: new List<DocumentIntegrityError>();
	}
}
