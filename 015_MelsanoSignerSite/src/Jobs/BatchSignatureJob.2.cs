/*
 * Runs a signature batch as two Hangfire jobs on a shared base batch loop. InitializeBatchAsync
 * starts a signature for each document and stores the start responses in blob storage.
 * CompleteBatchAsync finishes each document from the supplied signatures, saves the merged
 * responses and deletes the hashes blob. The batch entity carries the blob keys between the two
 * phases: ToSignHashesStorageId is set in the first phase and cleared in the second. Each phase
 * passes its statuses, a per-document delegate, a counter delegate and a finishing delegate to
 * ProcessSignatureBatchAsync.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Hangfire;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Signature = Melsano.Signer.Api.Signature;
using DocumentBatchStatus = Melsano.Signer.Api.DocumentBatchStatus;
using DocumentBatchActionTypes = Melsano.Signer.Api.DocumentBatchActionTypes;

namespace Melsano.Signer.Site.Jobs
{
    public class BatchSignatureJob
        : BaseDocumentBatchJob<SignatureBatch, SignatureBatchArguments>, IBatchSignatureJob
    {
        private readonly AppDbContext dbContext;
        private readonly DocumentService documentService;
        private readonly DocumentBatchService batchService;
        private readonly BlobStorage blobStorage;
        private readonly DocumentBatchRepository batchRepository;
        private readonly NotificationService notificationService;
        private readonly ILogger<BatchSignatureJob> logger;
        private readonly Melsano.Spa.Engine.Services.IJobScheduler jobScheduler;

        public BatchSignatureJob(
            AppDbContext dbContext,
            DocumentService documentService,
            ILoggerFactory loggerFactory,
            Melsano.Spa.Engine.Services.IExecutionLocator executionLocator,
            DocumentRepository documentRepository,
            DocumentBatchService batchService,
            BlobStorage blobStorage,
            DocumentBatchRepository batchRepository,
            NotificationService notificationService,
            IOptions<BatchesConfig> batchesConfig,
            ILogger<BatchSignatureJob> logger,
            Melsano.Spa.Engine.Services.IJobScheduler jobScheduler
            )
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


        /// <summary>
        /// Initialization hands the base loop the statuses Reserved, Started and InitializeError,
        /// with startDocumentAsync as the per-document step. Its counter delegate increments
        /// InitializedCount, and finishStartSignatureBatchAsync runs as the finishing step.
        /// </summary>
        public async Task InitializeBatchAsync(Guid batchId, IJobCancellationToken jct)
        {
            await RunAsync(
                $"{batchId}",
                jct,
                async ct =>
                {
                    await ProcessSignatureBatchAsync(
                        batchId,
                        DocumentBatchStatus.Reserved,
                        DocumentBatchStatus.Started,
                        DocumentBatchStatus.InitializeError,
                        startDocumentAsync,
                        batch => batch.InitializedCount++,
                        finishStartSignatureBatchAsync,
                        ct,
                        true
                    );
                },
                true);
        }


        /// <summary>
        /// Completing fills both status slots here, and the flag is false where initialization
        /// passes true. Completion also adds a retry path: its retry status, Reserved, is the
        /// status InitializeBatchAsync starts from, so rewindSignatureBatch can send the batch
        /// through initialization again.
        /// </summary>
        public async Task CompleteBatchAsync(Guid batchId, IJobCancellationToken jct)
        {
            await RunAsync(
                $"{batchId}",
                jct,
                async ct =>
                {
                    await ProcessSignatureBatchAsync(
                        batchId,
                        DocumentBatchStatus.Completing,
                        DocumentBatchStatus.Completing,
                        DocumentBatchStatus.CompleteError,
                        completeDocumentAsync,
                        batch => batch.CompletedCount++,
                        finishCompleteSignatureBatchAsync,
                        ct,
                        false,
                        retryStatus: DocumentBatchStatus.Reserved,
                        retryAction: rewindSignatureBatch
                    );
                },
                true);
        }


        /// <summary>
        /// These overrides are thin pass-throughs. The batch comes from DocumentBatchRepository and
        /// its arguments from DocumentBatchService, and the status update's count is returned as-is
        /// for the base class to act on.
        /// </summary>
        protected async override Task<SignatureBatch> GetBatchAsync(Guid id)
        {
            var batch = await batchRepository.GetSignatureBatchAsync(id);
            return batch;
        }


        protected async override Task<SignatureBatchArguments> GetBatchArgumentsAsync(SignatureBatch batch)
        {
            var arguments = await batchService.GetBatchArgumentsAsync(batch);
            return arguments;
        }


        protected async override Task<int> TryUpdateBatchStatus(SignatureBatch batch, DocumentBatchStatus nextStatus)
        {
            var resultCount = await batchRepository.TryUpdateBatchStatus(batch.Id, nextStatus);
            return resultCount;
        }


        /// <summary>
        /// arguments.Documents must hold an entry whose DocumentId equals doc.Id, because its
        /// FlowActionId is read directly. The `as User` cast yields null when the batch agent is
        /// not a User.
        /// </summary>
        private async Task<Signature.StartSignatureResponse> startDocumentAsync(
            SignatureBatch batch,
            Document doc,
            SignatureBatchArguments arguments
        )
        {
            var docToSign = arguments.Documents.FirstOrDefault(d => d.DocumentId == doc.Id);
            var request = new Signature.StartSignatureRequest
            {
                Certificate = arguments.Certificate,
                UserTimeZoneOffset = arguments.UserTimeZoneOffset,
                FlowActionId = docToSign.FlowActionId
            };
            var response = await documentService.StartDocumentSignatureAsync(doc, request, batch.Agent as User);
            return response;
        }


        /// <summary>
        /// The key is set on the batch before the upload, and every start response from the run
        /// goes into that one blob; finishCompleteSignatureBatchAsync later deletes this blob and
        /// clears the key.
        /// </summary>
        private async Task finishStartSignatureBatchAsync(
            SignatureBatch batch,
            BatchStepResult<Signature.StartSignatureResponse> results,
            SignatureBatchArguments arguments
        )
        {
            batch.ToSignHashesStorageId = Guid.NewGuid().ToString();
            await blobStorage.PutAsync(
                BlobStorageFolders.ToSignHashes,
                batch.ToSignHashesStorageId,
                batch.Serialize(results));
        }


        private async Task<Signature.CompleteSignatureResponse> completeDocumentAsync(
            SignatureBatch batch,
            Document doc,
            SignatureBatchArguments arguments
        )
        {
            var sig = arguments.Signatures.FirstOrDefault(s => s.DocumentId == doc.Id);

            // A document with no matching signature returns null without calling the document
            // service.
            if (sig == null)
            {
                return null;
            }

            var request = new Signature.CompleteSignatureRequest
            {
                Signature = sig.Signature,
                Token = sig.Token,
                // Disable flow status notifications from the start; the flow documents
                // completed byt the batch status will be notified when the batch process is finished.
                DisableNotifications = true
            };
            // Flow status notifications stay on only when NotifyPendingActionsIndividually and
            // SendNotifications are both true. For example, true and false gives !true || !false =
            // true, so they are disabled.
            var response = await documentService.CompleteDocumentSignatureAsync(
                doc,
                request,
                false, // Do not check access token
                agent: batch.Agent as User,
                disableFlowStatusNotifications: !BatchesConfig.Value.NotifyPendingActionsIndividually || !arguments.SendNotifications
            );
            return response;
        }


        private async Task finishCompleteSignatureBatchAsync(
            SignatureBatch batch,
            BatchStepResult<Signature.CompleteSignatureResponse> results,
            SignatureBatchArguments arguments
        )
        {
            var batchCompletedResults = new BatchStepResult<Signature.CompleteSignatureResponse>(results);
            // An empty key means no earlier completion run stored results for this batch.
            // Otherwise the earlier results are loaded and appended, so the blob written below
            // holds the completed documents of every run.
            if (string.IsNullOrEmpty(batch.CompletedSignaturesStorageId))
            {
                batch.CompletedSignaturesStorageId = Guid.NewGuid().ToString();
            }
            else
            {

                var completedSignatures = await batchService.GetBatchCompletedDocumentsAsync(batch, false);
                batchCompletedResults.AddRange(completedSignatures);
            }

            if (arguments.SendNotifications)
            {
                try
                {
                    // Only this run's successful results are notified, not the merged set, so
                    // documents stored by an earlier run are not notified again here.
                    var completedPendingActionIds = results.Results
                        .FindAll(r => r.Success)
                        .ConvertAll(s => s.DocumentId);

                    if (completedPendingActionIds.Count > 0)
                    {
                        // DisablePendingActionNotifications mirrors
                        // NotifyPendingActionsIndividually, the same setting that decides whether
                        // completeDocumentAsync left per-document flow status notifications on.
                        await notificationService.BatchNotificationAsync(
                            new Melsano.Signer.Api.Notifications.BatchNotificationRequest
                            {
                                ActionType = DocumentBatchActionTypes.Signable,
                                DocumentIds = completedPendingActionIds,
                                DisablePendingActionNotifications = BatchesConfig.Value.NotifyPendingActionsIndividually
                            },
                            batch.Agent as User);
                    }
                }
                catch (Exception ex)
                {
                    // Notification failures are logged and swallowed, so the blob writes below
                    // still run.
                    logger.LogError(
                        EventIds.BatchSignatureJobNotificationsFailed,
                        ex,
                        "An error occurred while trying to notify the flow participants"
                    );
                }
            }

            await blobStorage.PutAsync(
                BlobStorageFolders.CompleteSignatureResponses,
                batch.CompletedSignaturesStorageId,
                batch.Serialize(batchCompletedResults)
            );
            // The hashes are deleted only after the responses are saved. The key is then cleared
            // so the batch no longer points at a removed blob.
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.ToSignHashes, batch.ToSignHashesStorageId);

            batch.ToSignHashesStorageId = null;
        }


        /// <summary>
        /// Queues a new InitializeBatchAsync job for the same batch with no cancellation token,
        /// instead of continuing the work in this run.
        /// </summary>
        private void rewindSignatureBatch(SignatureBatch batch)
        {
            jobScheduler.Enqueue<IBatchSignatureJob>(j => j.InitializeBatchAsync(batch.Id, JobCancellationToken.Null));
        }
    }
}
