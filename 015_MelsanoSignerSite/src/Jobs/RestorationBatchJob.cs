using System.Linq.Expressions;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class RestorationBatchJob(
    ILoggerFactory loggerFactory,
    IExecutionLocator executionLocator,
    DocumentBatchRepository documentBatchRepository,
    DocumentRepository documentRepository,
    AppDbContext dbContext,
    DocumentBatchService batchService,
    DocumentRestoreService documentRestoreService,
    BlobStorage blobStorage,
    IOptions<BatchesConfig> batchesConfig,
    IJobScheduler jobScheduler) : BaseDocumentBatchJob<RestorationBatch, RestorationBatchArguments>(dbContext, documentRepository, loggerFactory, batchesConfig, executionLocator, blobStorage), IRestorationBatchJob
{
    /// <summary>
    /// The same dictionary is handed to every deleted-document restore in this job instance, so
    /// what it collects is reused across all documents of the batch.
    /// </summary>
    private readonly Dictionary<Guid, List<SubscriptionAccessModel>> subscriptionAccessesCache = [];

    public async Task RunAsync(Guid batchId, IJobCancellationToken ct)
    {
        await base.RunAsync($"{batchId}", ct, ExecuteFunc, true);

        return;

        async Task ExecuteFunc(CancellationToken ct)
        {
            // A cancel request that arrived after all work was done is settled here as Canceled,
            // and no document is processed.
            if (await cancelIfRequestedBeforeStartAsync(batchId))
            {
                return;
            }

            // One round per run: the batch goes back to Processing and the job is scheduled again, so a
            // cancel requested meanwhile is found by the next run before it restores more.
            await ProcessSignatureBatchAsync<DocumentRestorationResultModel>(batchId,
                DocumentBatchStatus.Processing,
                DocumentBatchStatus.Processing,
                DocumentBatchStatus.FinishedSuccessfully,
                restoreDocumentAsync,
                b => b.CompletedCount++,
                finishRestorationBatchAsync,
                ct,
                rewindStatusIfExistsPendingDocuments: DocumentBatchStatus.Processing,
                rewindFunc: rewindRestorationBatch);
        }
    }

    protected override async Task<RestorationBatchArguments> GetBatchArgumentsAsync(RestorationBatch batch)
    {
        return await batchService.GetRestorationBatchArgumentsAsync(batch);
    }

    protected override string GetArgumentsStorageId(RestorationBatch batch) => batch.ArgumentsStorageId;

    protected override async Task<RestorationBatch?> GetBatchAsync(Guid id)
    {
        return await documentBatchRepository.GetRestorationBatchAsync(id);
    }

    protected override async Task<int> TryUpdateBatchStatus(RestorationBatch batch, DocumentBatchStatus nextStatus)
    {
        // The update applies only while the stored status still equals the one read, so a run that
        // lost the race to another status change gets 0 rows. Counters and ResultStorageId are
        // written in the same statement as the status.
        return await dbContext.RestorationBatches
            .Where(b => b.Id == batch.Id && b.StatusCode == batch.StatusCode)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StatusCode, nextStatus.GetCode())
                .SetProperty(b => b.CompletedCount, batch.CompletedCount)
                .SetProperty(b => b.ErrorCount, batch.ErrorCount)
                .SetProperty(b => b.ResultStorageId, batch.ResultStorageId));
    }

    private async Task<bool> cancelIfRequestedBeforeStartAsync(Guid batchId)
    {
        RestorationBatch? batch = await GetBatchAsync(batchId);
        // Precondition: the batch id exists.
        if (batch!.Status != DocumentBatchStatus.CancelRequested)
        {
            return false;
        }
        // The row count is not checked, so true is returned and no work runs even when the status
        // changed after it was read.
        await TryUpdateBatchStatus(batch, DocumentBatchStatus.Canceled);

        // Nothing to do here. If there is cancellation request while we still have something to do,
        // we will handle it in ProcessSignatureBatchAsync.
        // We only handle this extra case when the work was already completed, so we can't handle it there.
        return true;
    }

    /// <summary>
    /// Restores one document based on restoration type.
    /// </summary>
    private async Task<DocumentRestorationResultModel> restoreDocumentAsync(RestorationBatch batch, Document doc, RestorationBatchArguments arguments)
    {
        // Every type other than CanceledOrExpired is handled as a deleted-document restore.
        return arguments.Type == DocumentRestorationTypes.CanceledOrExpired
            ? await documentRestoreService.RestoreCanceledOrExpiredStatusAsync(doc, batch.Agent, arguments.RemoveExpirationDate)
            : await documentRestoreService.RestoreDeletedDocumentAsync(doc, batch.Agent, subscriptionAccessesCache);
    }

    /// <summary>
    /// When the restoration batch finishes, we need to save the results to blob storage.
    /// We handle the previous results (if any) to not lose them.
    /// </summary>
    private async Task finishRestorationBatchAsync(RestorationBatch batch, BatchStepResult<DocumentRestorationResultModel> results, RestorationBatchArguments arguments)
    {
        var batchResults = new BatchStepResult<DocumentRestorationResultModel>(results);

        // First time we're finishing this batch
        if (string.IsNullOrEmpty(batch.ResultStorageId))
        {
            // Only the entity is set here; the id reaches the database with the next
            // TryUpdateBatchStatus, which writes ResultStorageId.
            batch.ResultStorageId = Guid.NewGuid().ToString();
        }
        else // This batch was probably resumed and has a previous result
        {
            var previousResults = await batchService.GetRestorationBatchResultsAsync(batch);
            // Stored results of an earlier run are merged in, and the blob under the same id is
            // overwritten, so a resumed batch keeps a single combined result.
            batchResults.AddRange(previousResults);
        }

        await blobStorage.PutAsync(BlobStorageFolders.RestorationBatchResults, batch.ResultStorageId, batch.Serialize(batchResults));
    }

    /// <summary>
    /// If there is an error while cancelling the batch, we need to schedule a job
    /// to make sure the batch is canceled.
    /// </summary>
    private void rewindRestorationBatch(RestorationBatch batch)
    {
        // The rerun enters cancelIfRequestedBeforeStartAsync, which turns a pending cancel request
        // into Canceled.
        jobScheduler.Enqueue<IRestorationBatchJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
    }
}
