/*
 * Runs batch signing in two phases: the first starts signing each document of the batch and stores
 * the returned to-sign hashes in blob storage, and the second completes each document with the
 * signatures supplied in the batch arguments and stores the responses. Each public entry point
 * hands ProcessSignatureBatchAsync its statuses, a per-document step, a counter increment and a
 * finishing step. State shared between the phases lives on the SignatureBatch entity as counters
 * and two storage ids, which TryUpdateBatchStatus writes together with the status. Only the
 * completion phase also supplies Created and rewindSignatureBatch, which enqueues a fresh
 * initialization job for the batch.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class BatchSignatureJob : BaseDocumentBatchJob<SignatureBatch, SignatureBatchArguments>, IBatchSignatureJob
{
    #region Private Fields

    /// <summary>
    /// dbContext and blobStorage are the same instances given to the base constructor; keeping them
    /// here lets the overrides and finishing steps use them directly.
    /// </summary>
    private readonly AppDbContext dbContext;
    private readonly DocumentService documentService;
    private readonly DocumentBatchService batchService;
    private readonly Services.BlobStorage blobStorage;
    private readonly DocumentBatchRepository batchRepository;
    private readonly NotificationService notificationService;
    private readonly ILogger<BatchSignatureJob> logger;
    private readonly IJobScheduler jobScheduler;

    #endregion Private Fields

    #region Constructors

    public BatchSignatureJob(AppDbContext dbContext, DocumentService documentService, ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
        DocumentRepository documentRepository, DocumentBatchService batchService, Services.BlobStorage blobStorage, DocumentBatchRepository batchRepository,
        NotificationService notificationService, IOptions<BatchesConfig> batchesConfig, ILogger<BatchSignatureJob> logger, IJobScheduler jobScheduler)
        : base(dbContext, documentRepository, loggerFactory, batchesConfig, executionLocator, blobStorage)
    {
        this.dbContext = dbContext;
        this.documentService = documentService;
        this.batchService = batchService;
        this.blobStorage = blobStorage;
        this.batchRepository = batchRepository;
        this.notificationService = notificationService;
        this.logger = logger;
        this.jobScheduler = jobScheduler;
    }

    #endregion Constructors

    #region BaseDocumentBatchJob

    protected override async Task<SignatureBatch> GetBatchAsync(Guid id)
    {
        var batch = await batchRepository.GetSignatureBatchAsync(id);

        return batch;
    }

    protected override string GetArgumentsStorageId(SignatureBatch batch) => batch.ArgumentsStorageId;

    protected override async Task<SignatureBatchArguments> GetBatchArgumentsAsync(SignatureBatch batch)
    {
        var arg = await batchService.GetBatchArgumentsAsync(batch);

        return arg;
    }

    /// <summary>
    /// The update only matches while the row still has the status held in memory, so it returns 1
    /// when this worker wins the transition and 0 when another worker already changed the status.
    /// Counters and both storage ids are written in the same statement, so they never land without
    /// the status change.
    /// </summary>
    protected override async Task<int> TryUpdateBatchStatus(SignatureBatch batch, DocumentBatchStatus nextStatus)
    {
        var total = await dbContext.SignatureBatches
            .Where(b => b.Id == batch.Id && b.StatusCode == batch.StatusCode)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StatusCode, nextStatus.GetCode())
                .SetProperty(b => b.CompletedCount, batch.CompletedCount)
                .SetProperty(b => b.InitializedCount, batch.InitializedCount)
                .SetProperty(b => b.CompletedSignaturesStorageId, batch.CompletedSignaturesStorageId)
                .SetProperty(b => b.ToSignHashesStorageId, batch.ToSignHashesStorageId));

        return total;
    }

    #endregion BaseDocumentBatchJob

    #region Public Methods

    public async Task InitializeBatchAsync(Guid batchId, IJobCancellationToken jct)
    {
        // Statuses required to start processing this arrowhead: Created (~1), NotProcessed(~2), NotCompleted (~6).
        // The batch status is NOT transitioned back after processing this arrowhead: the final conclusion is done by the CompleteBatchAsync job.
        await RunAsync(batchId.ToString(), jct, ct => ProcessSignatureBatchAsync(
            batchId,
            DocumentBatchStatus.Created,
            DocumentBatchStatus.NotProcessed,
            DocumentBatchStatus.NotCompleted,
            startDocumentAsync,
            b => b.InitializedCount++,
            finishStartSignatureBatchAsync,
            ct), true);
    }

    public async Task CompleteBatchAsync(Guid batchId, IJobCancellationToken jct)
    {
        // Unlike initialization, completion also passes false, Created and rewindSignatureBatch,
        // so this is the only path that can lead to the batch being initialized again.
        await RunAsync(batchId.ToString(), jct, ct => ProcessSignatureBatchAsync(
            batchId,
            DocumentBatchStatus.Initialized,
            DocumentBatchStatus.Initialized,
            DocumentBatchStatus.Completed,
            completeDocumentAsync,
            b => b.CompletedCount++,
            finishCompleteSignatureBatchAsync,
            ct,
            false,
            DocumentBatchStatus.Created,
            rewindSignatureBatch), true);
    }

    #endregion Public Methods

    #region Private Methods

    private async Task<StartSignatureResponse> startDocumentAsync(SignatureBatch batch, Document doc, SignatureBatchArguments arguments)
    {
        // Finds this document's entry in the arguments by id; its FlowActionId chooses the flow
        // action the signature is started for.
        var docSignature = arguments.Documents.FirstOrDefault(d => d.DocumentId == doc.Id);

        // Only the consent version is copied into a new object, and a null consent stays null.
        var args = new StartSignatureRequest()
        {
            Certificate = arguments.Certificate,
            UserTimeZoneOffset = arguments.UserTimeZoneOffset,
            Consent = arguments.Consent is null ? null : new() { Version = arguments.Consent.Version },
            FlowActionId = docSignature.FlowActionId
        };

        // batch.Agent becomes null here when it is not a User, since the as cast does not throw.
        var response = await documentService.StartDocumentSignatureAsync(doc, args, batch.Agent as User, arguments.IsPublic);

        return response;
    }

    private async Task finishStartSignatureBatchAsync(SignatureBatch batch, BatchStepResult<StartSignatureResponse> results, SignatureBatchArguments arguments)
    {
        // A new id is made on each call, so a rerun of the start phase writes a new hashes blob;
        // TryUpdateBatchStatus saves the id with the status.
        batch.ToSignHashesStorageId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.ToSignHashes, batch.ToSignHashesStorageId, batch.Serialize(results));
    }

    private async Task<CompleteSignatureResponse> completeDocumentAsync(SignatureBatch batch, Document doc, SignatureBatchArguments arguments)
    {
        var docSignature = arguments.Signatures.FirstOrDefault(d => d.DocumentId == doc.Id);

        // A document with no supplied signature yields null and no completion request is sent for
        // it.
        if (docSignature == null)
        {
            return null;
        }

        var args = new CompleteSignatureRequest
        {
            Signature = docSignature.Signature,
            Token = docSignature.Token,
            DisableNotifications = true, // Notifications are sent in batch, after all documents are processed
        };
        
        // Per-document notifications are on only when NotifyPendingActionsIndividually and
        // SendNotifications are both true. Example: true/true gives true; true/false gives false.
        var response = await documentService.CompleteDocumentSignatureAsync(doc, args, arguments.Evidences, false, batch.Agent as User, notificationsEnabled: BatchesConfig.Value.NotifyPendingActionsIndividually && arguments.SendNotifications);

        return response;
    }

    private async Task finishCompleteSignatureBatchAsync(SignatureBatch batch, BatchStepResult<CompleteSignatureResponse> results, SignatureBatchArguments arguments)
    {
        var batchCompletedResults = new BatchStepResult<CompleteSignatureResponse>(results);

        // When a responses blob already exists, its entries are added to this run's results, so
        // the blob grows across runs: 3 documents completed earlier plus 2 now are written back as
        // 5.
        if (string.IsNullOrEmpty(batch.CompletedSignaturesStorageId))
        {
            batch.CompletedSignaturesStorageId = Guid.NewGuid().ToString();
        }
        else
        {
            var previouslyCompletedResults = await batchService.GetBatchCompletedDocumentsAsync(batch, fetchAllContent: false);

            batchCompletedResults.AddRange(previouslyCompletedResults);
        }

        if (arguments.SendNotifications)
        {
            try
            {
                // Only documents that succeeded in this run are listed; entries merged from
                // earlier runs are not notified again here.
                var processedDocumentIds = results.Results
                    .FindAll(r => r.Success)
                    .ConvertAll(s => s.DocumentId);

                if (processedDocumentIds.Count > 0)
                {
                    // When pending actions were already notified per document in
                    // completeDocumentAsync, the batch notice turns off its own pending-action
                    // notices.
                    await notificationService.BatchNotificationAsync(new()
                    {
                        ActionType = DocumentBatchActionTypes.Signing,
                        DocumentIds = processedDocumentIds,
                        DisablePendingActionNotifications = BatchesConfig.Value.NotifyPendingActionsIndividually
                    }, batch.Agent as User);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the responses are still stored and the
                // hashes blob still removed.
                logger.LogError(EventIds.BatchSignatureJobNotificationsFailed, ex, "An error occurred while trying to notify the flow participants");
            }
        }

        // Responses are written before the hashes blob is deleted, so a failure between the two
        // leaves the hashes rather than losing results.
        await blobStorage.PutAsync(BlobStorageFolders.CompleteSignatureResponses, batch.CompletedSignaturesStorageId, batch.Serialize(batchCompletedResults));
        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.ToSignHashes, batch.ToSignHashesStorageId);

        // Cleared so the next status update writes null in place of the deleted blob's id.
        batch.ToSignHashesStorageId = null;
    }

    private void rewindSignatureBatch(SignatureBatch batch)
    {
        // Schedules a separate initialization job rather than running it inline; Hangfire supplies
        // a real token in place of JobCancellationToken.Null when the job runs.
        jobScheduler.Enqueue<IBatchSignatureJob>(j => j.InitializeBatchAsync(batch.Id, JobCancellationToken.Null));
    }

    #endregion Private Methods
}
