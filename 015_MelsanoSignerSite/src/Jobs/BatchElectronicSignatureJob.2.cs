/*
 * Processes an electronic-signature document batch as a Hangfire job. RunAsync hands the batch ID
 * to the base job runner, which calls ProcessSignatureBatchAsync with this class's callbacks:
 * signDocumentAsync signs one document, a lambda increments CompletedCount,
 * finishElectronicSignatureBatchAsync stores results and sends notifications, and
 * rewindElectronicSignatureBatch enqueues the same job again. The overrides load the batch and its
 * arguments through the repository and batch service. They also update the batch status only while
 * it is still Queued or Processing.
 */
using Hangfire;
using Hangfire.Server;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Job to process batches that require electronic signatures
    /// </summary>
    public class BatchElectronicSignatureJob : BaseDocumentBatchJob<ElectronicSignatureBatch, ElectronicSignatureBatchArguments>, IBatchElectronicSignatureJob
    {
        /// <summary>
        /// These fields are set from the constructor's injected services; the base class keeps its
        /// own private copies of dbContext and blobStorage, so this class needs its own references.
        /// </summary>
        private readonly DocumentBatchRepository documentBatchRepository;
        private readonly AppDbContext dbContext;
        private readonly DocumentBatchService batchService;
        private readonly NotificationService notificationService;
        private readonly DocumentService documentService;
        private readonly BlobStorage blobStorage;
        private readonly ILogger<BatchElectronicSignatureJob> logger;
        private readonly IJobScheduler jobScheduler;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loggerFactory"></param>
        /// <param name="executionLocator"></param>
        /// <param name="documentBatchRepository"></param>
        /// <param name="documentRepository"></param>
        /// <param name="dbContext"></param>
        /// <param name="batchService"></param>
        /// <param name="notificationService"></param>
        /// <param name="documentService"></param>
        /// <param name="blobStorage"></param>
        /// <param name="batchesConfig"></param>
        /// <param name="logger"></param>
        /// <param name="jobScheduler"></param>
        public BatchElectronicSignatureJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, DocumentBatchRepository documentBatchRepository,
                                           DocumentRepository documentRepository, AppDbContext dbContext, DocumentBatchService batchService,
                                           NotificationService notificationService, DocumentService documentService, BlobStorage blobStorage,
                                           IOptions<BatchesConfig> batchesConfig, ILogger<BatchElectronicSignatureJob> logger, IJobScheduler jobScheduler)
            : base(dbContext, documentRepository, loggerFactory, batchesConfig, executionLocator, blobStorage)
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


        /// <summary>
        /// Runs the job
        /// </summary>
        /// <param name="batchId">The ID of the batch to process</param>
        /// <param name="jct">The Job Cancellation Token (provided by Hangfire)</param>
        /// <returns></returns>
        public async Task RunAsync(Guid batchId, IJobCancellationToken jct)
        {
            // The batch ID, as a string, is passed to the base runner, and
            // throwExceptionToJobAbort is true.
            await base.RunAsync($"{batchId}", jct, async ct =>
            {
                // Passes no save-after-process flag and a Queued rewind status with
                // rewindElectronicSignatureBatch, which re-enqueues this job for the same batch.
                await ProcessSignatureBatchAsync(batchId, DocumentBatchStatus.Queued, DocumentBatchStatus.Queued, DocumentBatchStatus.Completed,
                    signDocumentAsync, b => b.CompletedCount++, finishElectronicSignatureBatchAsync, ct,
                    shouldSaveChangesAfterProcess: false, rewindStatusIfExistsPendingDocuments: DocumentBatchStatus.Queued,
                    rewindFunc: rewindElectronicSignatureBatch);
            }, throwExceptionToJobAbort: true);
        }



        /// <summary>
        /// Returns a batch by its ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected override async Task<ElectronicSignatureBatch> GetBatchAsync(Guid id)
        {
            var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);

            return batch;
        }


        /// <summary>
        /// Returns the batch arguments based on the batch's properties
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        protected override async Task<ElectronicSignatureBatchArguments> GetBatchArgumentsAsync(ElectronicSignatureBatch batch)
        {
            var batchArguments = await batchService.GetElectronicSignatureBatchArgumentsAsync(batch);

            return batchArguments;
        }


        /// <summary>
        /// Tries to update the batch status to the given status, as long as the batch is still queued or being processed.
        /// Returns the number of registers affected in the database.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="nextStatus"></param>
        /// <returns></returns>
        protected override async Task<int> TryUpdateBatchStatus(ElectronicSignatureBatch batch, DocumentBatchStatus nextStatus)
        {
            // This is a conditional update: the status changes only if the stored row is still
            // Queued or Processing, so a batch already in another status is left untouched and the
            // count is 0.
            int count = await dbContext.TryUpdateEntityPropertyAsync(batch, b => b.Status, nextStatus,
                            where: b => b.Status == DocumentBatchStatus.Queued || b.Status == DocumentBatchStatus.Processing);

            return count;
        }

        /// <summary>
        /// Returns null when the document has no matching flow action; otherwise it signs and
        /// reports success for that document ID.
        /// </summary>
        private async Task<BatchItemResultModel> signDocumentAsync(ElectronicSignatureBatch batch, Document doc, ElectronicSignatureBatchArguments arguments)
        {
            // A document not listed in the arguments yields a null flowActionId, which then
            // matches no flow action.
            var flowActionId = arguments.Documents.FirstOrDefault(d => d.DocumentId == doc.Id)?.FlowActionId;
            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);

            if (flowAction == null)
                return null;

            // Pending-action notifications are disabled unless both the config asks for individual
            // notifications and the batch sends notifications. For example, true and true gives
            // false, so they stay enabled, while either false disables them. Agent is cast with
            // as, giving null when it is not a User.
            await documentService.BatchElectronicSignatureAsync(doc, batch.Agent as User, flowAction, arguments.UserTimeZoneOffset, arguments.Evidences, true,
                    disablePendingActionNotifications: !BatchesConfig.Value.NotifyPendingActionsIndividually || !arguments.SendNotifications);

            return new BatchItemResultModel { Id = doc.Id, Success = true };
        }

        /// <summary>
        /// Merges this run's results with any stored from earlier runs, optionally sends one batch
        /// notification, and writes the combined results to blob storage.
        /// </summary>
        private async Task finishElectronicSignatureBatchAsync(ElectronicSignatureBatch batch, BatchStepResult<BatchItemResultModel> results, ElectronicSignatureBatchArguments arguments)
        {
            var batchResults = new BatchStepResult<BatchItemResultModel>(results);
            // A batch without a result key is on its first finish and gets a new GUID key. A batch
            // that already has one was run before, for example after a rewind, so earlier results
            // are loaded and appended so that no earlier entry is dropped.
            if (string.IsNullOrEmpty(batch.ResultStorageId))
            {
                batch.ResultStorageId = Guid.NewGuid().ToString();
            }
            else {
                var serializedResults = await this.batchService.GetElectronicSignatureBatchResultsAsync(batch);
                batchResults.AddRange(serializedResults);
            }

            // Notification errors are caught and logged so that the results are still written to
            // blob storage afterwards.
            if (arguments.SendNotifications)
            {
                try
                {
                    // Only successful items from this run are notified, not the merged earlier
                    // results, so documents from a previous run are not notified twice.
                    var docIds = results.Results.FindAll(r => r.Success).ConvertAll(s => s.DocumentId);
                    // An empty success list skips the notification request entirely.
                    if (docIds.Count > 0)
                    {
                        await notificationService.BatchNotificationAsync(new Api.Notifications.BatchNotificationRequest 
                        {
                            ActionType = DocumentBatchActionTypes.ElectronicSignature,
                            DocumentIds = docIds,
                            DisablePendingActionNotifications = this.BatchesConfig.Value.NotifyPendingActionsIndividually
                        }, batch.Agent as User);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogError(EventIds.BatchSignatureJobNotificationsFailed, ex, "An error occurred while trying to notify the flow participants");
                }
            }

            // The combined results are stored under the batch's result key, so each later run
            // writes to the same key.
            await blobStorage.PutAsync(BlobStorageFolders.ElectronicSignatureBatchResults, batch.ResultStorageId, batch.Serialize(batchResults));
        }

        private void rewindElectronicSignatureBatch(ElectronicSignatureBatch batch)
        {
            // JobCancellationToken.Null is passed because Hangfire supplies the real token when
            // the queued job runs.
            jobScheduler.Enqueue<IBatchElectronicSignatureJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
        }
    }
}
