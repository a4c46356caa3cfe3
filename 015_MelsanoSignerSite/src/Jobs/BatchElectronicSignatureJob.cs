/*
 * Signs a batch of documents electronically as a background job built on the base round loop.
 * Running serves as both the initial and the processing status, Completed is the final status, and
 * each successful document increments CompletedCount. Each round's results are merged with earlier
 * ones and written to blob storage. Because a rewind to Running is always supplied, a run handles
 * one round and, while ids remain, enqueues a fresh run that resumes from the saved arguments.
 * Status writes are conditional bulk updates that also carry CompletedCount and ResultStorageId.
 */
using System.Linq.Expressions;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
// ReSharper disable RedundantDefaultMemberInitializer

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Jobs;

public class BatchElectronicSignatureJob : BaseDocumentBatchJob<ElectronicSignatureBatch, ElectronicSignatureBatchArguments>, IBatchElectronicSignatureJob
{
    private readonly DocumentBatchRepository documentBatchRepository;
    private readonly AppDbContext dbContext;
    private readonly DocumentBatchService batchService;
    private readonly NotificationService notificationService;
    private readonly DocumentService documentService;
    private readonly BlobStorage blobStorage;
    private readonly ILogger<BatchElectronicSignatureJob> logger;
    private readonly IJobScheduler jobScheduler;

    public BatchElectronicSignatureJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        DocumentBatchRepository documentBatchRepository,
        DocumentRepository documentRepository,
        AppDbContext dbContext,
        DocumentBatchService batchService,
        NotificationService notificationService,
        DocumentService documentService,
        BlobStorage blobStorage,
        IOptions<BatchesConfig> batchesConfig,
        ILogger<BatchElectronicSignatureJob> logger,
        IJobScheduler jobScheduler
        ) : base(dbContext, documentRepository, loggerFactory, batchesConfig, executionLocator, blobStorage)
    {
        this.documentBatchRepository = documentBatchRepository;
        this.dbContext = dbContext;
        this.batchService = batchService;
        this.notificationService = notificationService;
        this.documentService = documentService;
        this.blobStorage = blobStorage;
        this.logger = logger;
        this.jobScheduler = jobScheduler;
    }

    public async Task RunAsync(Guid batchId, IJobCancellationToken jct)
    {
        // Because the initial and processing statuses are both Running, the claim step rewrites
        // Running over itself and fails only if the status changed between loading the batch and
        // writing it.
        await base.RunAsync($"{batchId}", jct, ct =>
            ProcessSignatureBatchAsync(batchId, DocumentBatchStatus.Running, DocumentBatchStatus.Running, DocumentBatchStatus.Completed,
                signDocumentAsync, b => b.CompletedCount++,
                finishElectronicSignatureBatchAsync, ct,
                rewindStatusIfExistsPendingDocuments: DocumentBatchStatus.Running,
                rewindFunc: rewindElectronicSignatureBatch)
        ,true);
    }

    protected override async Task<ElectronicSignatureBatchArguments> GetBatchArgumentsAsync(ElectronicSignatureBatch batch)
    {
        var arguments = await batchService.GetElectronicSignatureBatchArgumentsAsync(batch);

        return arguments;
    }

    protected override string GetArgumentsStorageId(ElectronicSignatureBatch batch) => batch.ArgumentsStorageId;

    protected override async Task<ElectronicSignatureBatch> GetBatchAsync(Guid id)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);

        return batch;
    }

    /// <summary>
    /// Bulk update that bypasses the change tracker and matches only while the stored status equals
    /// the one in memory, so a concurrent change makes it return 0 and leaves the row untouched.
    /// This is also how the in-memory CompletedCount and ResultStorageId reach the database.
    /// </summary>
    protected override async Task<int> TryUpdateBatchStatus(ElectronicSignatureBatch batch, DocumentBatchStatus nextStatus)
    {
        return await dbContext.ElectronicSignatureBatches
            .Where(b => b.Id == batch.Id && b.StatusCode == batch.StatusCode)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StatusCode, nextStatus.GetCode())
                .SetProperty(b => b.CompletedCount, batch.CompletedCount)
                .SetProperty(b => b.ResultStorageId, batch.ResultStorageId)
            );
    }

    private async Task<BatchItemResultModel> signDocumentAsync(
        ElectronicSignatureBatch batch,
        Document doc,
        ElectronicSignatureBatchArguments arguments)
    {
        var flowActionId = arguments.Documents
            .FirstOrDefault(d => d.DocumentId == doc.Id)?.FlowActionId;

        var flowAction = doc.FlowActions
            .FirstOrDefault(fa => fa.Id == flowActionId);

        // Nothing is signed here, yet returning normally makes the base record a success with a
        // null result and increment CompletedCount.
        if (flowAction == null)
            return null!;

        // Per-document notifications stay enabled only when NotifyPendingActionsIndividually is on
        // and the arguments ask for notifications.
        await documentService.BatchElectronicSignatureAsync(
            document: doc,
            user: batch.Agent as User,
            flowAction: flowAction,
            timeZoneCode: arguments.UserTimeZoneOffset,
            evidences: arguments.Evidences,
            isGroup: true,
            disableSendNotifications: !BatchesConfig.Value.NotifyPendingActionsIndividually || !arguments.SendNotifications,
            isPublic: arguments.IsPublic,
            consentTermsAccepted: arguments.Consent);

        return new BatchItemResultModel { Id = doc.Id, Success = true };
    }

    private async Task finishElectronicSignatureBatchAsync(
        ElectronicSignatureBatch batch,
        BatchStepResult<BatchItemResultModel> results,
        ElectronicSignatureBatchArguments arguments)
    {
        // Starts from this round's results; earlier rounds are appended once a result id exists,
        // so the rewritten blob holds the results of every round so far.
        BatchStepResult<BatchItemResultModel> batchResults = new(results);

        // On the first round the id is set only in memory; it is persisted by the status update
        // the base issues after this callback returns.
        if (string.IsNullOrEmpty(batch.ResultStorageId))
            batch.ResultStorageId = Guid.NewGuid().ToString();
        else
        {
            var previousResults = await batchService.GetElectronicSignatureBatchResultsAsync(batch);
            batchResults.AddRange(previousResults);
        }

        if (arguments.SendNotifications)
        {
            try
            {
                // Uses only this round's successes, so documents from earlier rounds are not
                // notified again; skipped documents with no flow action are counted here as well.
                var successfulDocIds = results.Results.FindAll(r => r.Success).ConvertAll(s => s.DocumentId);
                if (successfulDocIds.Count > 0)
                {
                    // Within this branch, pending-action notices go out either per document or
                    // with this batch notification, depending on NotifyPendingActionsIndividually,
                    // but not both.
                    await notificationService.BatchNotificationAsync(new BatchNotificationRequest
                    {
                        ActionType = DocumentBatchActionTypes.Signature,
                        DocumentIds = successfulDocIds,
                        DisablePendingActionNotifications = BatchesConfig.Value.NotifyPendingActionsIndividually
                    }, batch.Agent as User);
                }
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed, so the results below are still written.
                logger.LogError(EventIds.BatchSignatureJobNotificationsFailed, e,
                    "An error occurred while trying to notify the flow participants");
            }
        }

        await blobStorage.PutAsync(
            BlobStorageFolders.ElectronicSignatureBatchResults,
            batch.ResultStorageId,
            batch.Serialize(batchResults));
    }

    private void rewindElectronicSignatureBatch(ElectronicSignatureBatch batch)
    {
        // Queues a new run with no cancellation token; that run reloads the batch, finds it
        // Running, and continues the loop.
        jobScheduler.Enqueue<IBatchElectronicSignatureJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
    }
}
