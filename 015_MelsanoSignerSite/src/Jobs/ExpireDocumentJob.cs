/*
 * Expires a set of documents whose ids are read from a JSON arguments blob. It processes them in
 * rounds sized by BatchesConfig.NumberDocumentsPerExpirationRound, logging and collecting the ids
 * that fail. On full success it deletes the arguments blob. Otherwise it overwrites the same blob
 * with only the failed ids and throws, so a retry processes just those ids. When a Hangfire
 * PerformContext shows the job is on its tenth attempt or later, it instead writes the failed ids
 * to a dead-letter folder, deletes the arguments blob and returns normally.
 */
using Hangfire;
using Hangfire.Server;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class ExpireDocumentJob : BaseJob, IExpireDocumentJob
{
    private DocumentService documentService;
    private Services.BlobStorage blobStorage;
    private IOptions<BatchesConfig> batchesConfig;
    private DocumentRepository documentRepository;
    private readonly ILogger<ExpireDocumentJob> logger;

    public ExpireDocumentJob(
        DocumentService documentService,
        ILoggerFactory loggerFactory,
        Services.BlobStorage blobStorage,
        IOptions<BatchesConfig> batchesConfig,
        IExecutionLocator executionLocator, DocumentRepository documentRepository
    ) : base(loggerFactory, executionLocator)
    {
        this.documentService = documentService;
        this.blobStorage = blobStorage;
        this.batchesConfig = batchesConfig;
        this.documentRepository = documentRepository;
        // The logger is created from the factory, not injected.
        this.logger = loggerFactory.CreateLogger<ExpireDocumentJob>();
    }

    /// <summary>
    /// Overload preserved so callers that don't have a Hangfire PerformContext handy keep working.
    /// </summary>
    public Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct)
        => RunExpireDocumentAsync(argsBlobStorageId, jct, context: null);

    /// <summary>
    /// Retry-aware variant. The PerformContext carries the current job's RetryCount. On the 10th
    /// attempt the failing docIds are dead-lettered to a dedicated blob storage folder, the
    /// pending arguments blob is removed and the job terminates without throwing.
    /// </summary>
    public async Task RunExpireDocumentAsync(string argsBlobStorageId, IJobCancellationToken jct, PerformContext context = null)
    {
        await base.RunAsync("Expire documents in Blob storage with id " + argsBlobStorageId, jct, ct => 
            expireDocumentAsync(argsBlobStorageId, ct, context), true);
    }

    private async Task expireDocumentAsync(string argsBlobStorageId, CancellationToken ct, PerformContext context)
    {
        byte[] encodedJson = await blobStorage.GetAsync(BlobStorageFolders.ExpireDocumentsJson, argsBlobStorageId);

        MultipleDocumentsJobArguments args = MultipleDocumentsJobArguments.Deserialize(encodedJson);
            
        var failedDocIds = new List<Guid>();
            
        // A do-while runs at least one round even if the arguments hold no pending ids.
        do
        {
            List<Guid> docIds = args.GetDocumentIdsToProcess(batchesConfig.Value.NumberDocumentsPerExpirationRound);

            // Ids that are not found in the repository produce no document. They are never added
            // to failedDocIds and are simply passed over.
            List<Entities.Document> documents = await documentRepository.SelectByIdsAsync(docIds, false, ct);
                
            foreach (var doc in documents)
            {
                try
                {
                    await documentService.ExpireDocumentAsync(doc, ct);
                }
                catch(Exception e)
                {
                    logger.LogError(e, "Error expiring document {DocumentId}", doc.Id);
                    failedDocIds.Add(doc.Id);
                }
            }

            // The offset advances by the ids requested, not by documents found, so missing ids
            // cannot stall the loop.
            args.OffsetDocuments(docIds.Count);
        }
        while (args.HasPendingDocuments());

        if (failedDocIds.Count == 0)
        {
            await deleteExpireDocumentsJsonAsync(argsBlobStorageId);
            return;
        }

        // `RetryCount` is zero on the first execution and increments with each retry, so the 10th
        // attempt has RetryCount == 9. Null means a non-Hangfire caller — fall through to the
        // normal throw path so behavior is unchanged there.
        if (context != null)
        {
            // Adds one to turn the retry count into an attempt number. For example, RetryCount 9
            // gives retryCount 10, which takes the terminal branch. A missing parameter counts as
            // attempt 1.
            int retryCount = (context.GetJobParameter<int?>("RetryCount") ?? 0) + 1;
            if (retryCount >= 10)
            {
                var deadLetter = new MultipleDocumentsJobArguments { DocumentIds = failedDocIds };
                // A failure to write the dead-letter blob is only logged. The terminal branch
                // still logs critically, deletes the arguments blob and returns.
                try
                {
                    await blobStorage.PutAsync(
                        BlobStorageFolders.FailedDocumentExpirationsJson,
                        argsBlobStorageId,
                        deadLetter.Serialize());
                }
                catch (Exception e)
                {
                    logger.LogError(e,
                        "Error writing dead-letter blob for expire documents {ArgsBlobStorageId}",
                        argsBlobStorageId);
                }

                logger.LogCritical(
                    "Terminal failure: {FailedDocsCount} documents could not be expired after {RetryCount} attempts. Dead-letter blob key: {ArgsBlobStorageId}",
                    failedDocIds.Count,
                    retryCount,
                    argsBlobStorageId);

                await deleteExpireDocumentsJsonAsync(argsBlobStorageId);
                return;
            }
        }

        var perHourRetryArgs = new MultipleDocumentsJobArguments { DocumentIds = failedDocIds };
        // The same blob key is overwritten, so the next attempt reads only the ids that failed
        // this time.
        await blobStorage.PutAsync(
            BlobStorageFolders.ExpireDocumentsJson,
            argsBlobStorageId,
            perHourRetryArgs.Serialize());

        // Throwing marks the Hangfire attempt as failed, which lets Hangfire schedule the next
        // retry.
        throw new Exception($"{failedDocIds.Count} document(s) failed to expire");
    }

    private async Task deleteExpireDocumentsJsonAsync(string blobStorageId)
    {
        // Deletion errors are caught and logged so that cleaning up the blob never turns a
        // finished run into a failed one.
        try
        {
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.ExpireDocumentsJson, blobStorageId);
        }
        catch(Exception e)
        {
            logger.LogError(e, "Error deleting expire documents json {BlobStorageId}", blobStorageId);
        }
    }

}
