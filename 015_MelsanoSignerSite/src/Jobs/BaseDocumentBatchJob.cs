/*
 * Runs a document batch job in rounds. It first claims the batch by conditionally moving its
 * status from an initial code to a processing code. It then repeatedly takes a slice of document
 * ids from the batch arguments, passes each loaded document to a caller-supplied function, and
 * hands the round's results to a finish callback. Subclasses decide how the batch and its
 * arguments are loaded and how a status change is written; because that write is conditioned on
 * the status held in memory, the in-memory StatusCode is updated after each write. A round can
 * instead pass the remaining work to a new run by saving the arguments and calling a rewind
 * callback.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Jobs;

public abstract class BaseDocumentBatchJob<TBatch, TBatchArguments> : BaseJob
    where TBatch : DocumentBatch
    where TBatchArguments : IDocumentBatchArguments
{
    private readonly AppDbContext dbContext;
    private readonly DocumentRepository documentRepository;
    private readonly BlobStorage blobStorage;

    protected readonly IOptions<BatchesConfig> BatchesConfig;

    public BaseDocumentBatchJob(AppDbContext dbContext, DocumentRepository documentRepository,
        ILoggerFactory loggerFactory, IOptions<BatchesConfig> batchesConfig, IExecutionLocator executionLocator, BlobStorage blobStorage)
        : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        this.documentRepository = documentRepository;
        BatchesConfig = batchesConfig;
        this.blobStorage = blobStorage;
    }

    protected abstract Task<TBatch> GetBatchAsync(Guid id);

    protected abstract Task<TBatchArguments> GetBatchArgumentsAsync(TBatch batch);

    /// <summary>
    /// The blob (JobArgumentsJson) the batch's arguments are kept in.
    /// </summary>
    protected abstract string GetArgumentsStorageId(TBatch batch);

    /// <summary>
    /// Returns the number of rows written; ProcessSignatureBatchAsync stops the run when claiming
    /// the batch returns zero.
    /// </summary>
    protected abstract Task<int> TryUpdateBatchStatus(TBatch batch, DocumentBatchStatus nextStatus);

    /// <summary>
    /// Base function to process document batch jobs.
    /// </summary>
    protected async Task ProcessSignatureBatchAsync<T>(Guid batchId, DocumentBatchStatus initialStatus,
        DocumentBatchStatus processingStatus, DocumentBatchStatus finalStatus,
        Func<TBatch, Document, TBatchArguments, Task<T>> processDocFunc,
        Action<TBatch> incrementCountFunc, Func<TBatch, BatchStepResult<T>, TBatchArguments, Task> finishBatchFunc,
        CancellationToken ct, bool shouldSaveChangesAfterProcess = false,
        DocumentBatchStatus? rewindStatusIfExistsPendingDocuments = null,
        Action<TBatch>? rewindFunc = null) where T : IDocumentProcessingResult
    {
        var batch = await GetBatchAsync(batchId);
        var batchHasChanged = false;

        if (batch.StatusCode == initialStatus.GetCode())
        {
            // When the initial and processing codes are equal, this write only confirms that the
            // stored status has not changed since the batch was loaded.
            if (await TryUpdateBatchStatus(batch, processingStatus) == 0)
                return;
            batch.StatusCode = processingStatus.GetCode();
            batchHasChanged = true;
        }
        else if (batch.StatusCode != processingStatus.GetCode())
        {
            // A cancel requested while the batch ran is settled here; any other status is final
            // or belongs to another run.
            if (batch.StatusCode == DocumentBatchStatus.CancelRequested.GetCode())
                await TryUpdateBatchStatus(batch, DocumentBatchStatus.Canceled);
            return;
        }

        // Arguments are read once and then advanced in memory round by round; only the rewind path
        // writes them back.
        var arguments = await GetBatchArgumentsAsync(batch);

        while (true)
        {
            if (ct.IsCancellationRequested)
                break;

            // Each round takes the next of the batch's documents past the arguments' offset, so the loop
            // ends once none are left.
            var documentIds = arguments.GetDocumentIdsToProcess(BatchesConfig.Value.NumberDocumentsPerSignatureRound);

            // With a round size of 50 and 120 ids, the rounds take 50, then 50, then 20, and an
            // empty slice then ends the loop, unless a rewind ends the run earlier.
            if (documentIds.Count == 0)
                break;

            var documents = await documentRepository.GetUnsignedDocumentsAsync(documentIds);
            // The offset grows by the number of ids requested, not the number of documents loaded,
            // so ids the repository does not return are passed over rather than retried.
            arguments.OffsetDocuments(documentIds.Count);

            BatchStepResult<T> results = new();

            foreach (var doc in documents)
            {
                if (ct.IsCancellationRequested)
                    break;

                try
                {
                    results.Add(new ItemResultModel<T>
                    {
                        DocumentId = doc.Id,
                        Success = true,
                        Result = await processDocFunc(batch, doc, arguments)
                    });
                    // Reached only when processDocFunc returns without throwing, including when it
                    // returns a null result.
                    incrementCountFunc(batch);
                }
                catch (Exception e)
                {
                    Logger.LogError(EventIds.BatchSignatureJobFailed, e,
                        $"An error occurred while trying to handle the i({doc.Id}) in b({batch.Id})");
                    results.Add(new ItemResultModel<T>
                    {
                        DocumentId = doc.Id,
                        Success = false,
                        Error = e.Message
                    });
                }
            }

            // Reloads every tracked entity other than batches from the database, which drops
            // unsaved changes the round left on them while the batch keeps its in-memory counters.
            var expiredCompletedEntities = dbContext.ChangeTracker.Entries().Where(e => e.Entity is not DocumentBatch).ToList();
            foreach (var expiredEntity in expiredCompletedEntities)
                await expiredEntity.ReloadAsync();

            var numberOfSucceededDocs = results.Results.FindAll(r => r.Success).Count;
            var numberOfFailedDocs = results.Results.FindAll(r => !r.Success).Count;

            if (finishBatchFunc != null)
                await finishBatchFunc(batch, results, arguments);
            batchHasChanged = true;

            // No document of this step could be handled, so the pending ones would only fail again
            if (numberOfSucceededDocs == 0 && numberOfFailedDocs > 0)
                break;

            // This runs only when both rewind arguments are given and at least one id remains, so
            // a run that rewinds handles a single round.
            if (rewindStatusIfExistsPendingDocuments != null && rewindFunc != null
                && arguments.GetDocumentIdsToProcess(1).Count > 0)
            {
                // The next run reads the arguments again (as JsonService keeps them): they keep how far
                // this one got.
                await blobStorage.PutAsync(BlobStorageFolders.JobArgumentsJson, GetArgumentsStorageId(batch),
                    System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(arguments)));
                await TryUpdateBatchStatus(batch, rewindStatusIfExistsPendingDocuments.Value);
                // Kept equal to the stored code because the next conditional update compares
                // against it; this path returns before the final SaveChangesAsync.
                batch.StatusCode = rewindStatusIfExistsPendingDocuments.Value.GetCode();
                rewindFunc(batch);
                return;
            }

            // Rewriting the processing status lets the subclass's update carry the round's
            // counters to the database.
            await TryUpdateBatchStatus(batch, processingStatus);
        }

        // Reached after an empty slice, an all-failed round or a cancellation; only the first two
        // set the final status, so a cancelled run stays in the processing status.
        if (!ct.IsCancellationRequested)
        {
            var finalStatusCode = finalStatus.GetCode();
            if (batch.StatusCode != finalStatusCode)
            {
                await TryUpdateBatchStatus(batch, finalStatus);
                batch.StatusCode = finalStatusCode;
            }
            batchHasChanged = true;
        }

        if (shouldSaveChangesAfterProcess && batchHasChanged)
            await dbContext.SaveChangesAsync();
    }
}
