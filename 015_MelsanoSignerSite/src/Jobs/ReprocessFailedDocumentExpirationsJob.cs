/*
 * Moves a dead-letter blob of document expiration arguments back into the expire-documents flow.
 * runAsync reads the blob from the failed-expirations folder and stores its arguments under a new
 * GUID key in the expire-documents folder. It then enqueues an expiry job for that key and only
 * then deletes the dead-letter blob. A missing blob only logs a warning.
 */
using Hangfire;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class ReprocessFailedDocumentExpirationsJob : BaseJob, IReprocessFailedDocumentExpirationsJob
{
    private BlobStorage blobStorage;
    private IJobScheduler jobScheduler;
    private readonly ILogger<ReprocessFailedDocumentExpirationsJob> logger;

    public ReprocessFailedDocumentExpirationsJob(BlobStorage blobStorage, IJobScheduler jobScheduler, ILoggerFactory loggerFactory, IExecutionLocator executionLocator) : base(loggerFactory, executionLocator)
    {
        this.blobStorage = blobStorage;
        this.jobScheduler = jobScheduler;
        this.logger = loggerFactory.CreateLogger<ReprocessFailedDocumentExpirationsJob>();
    }

    public async Task RunAsync(string blobKey, IJobCancellationToken jct)
    {
        await base.RunAsync("Reprocess failed document expirations for blob " + blobKey, jct, ct => runAsync(blobKey, ct));
    }

    private async System.Threading.Tasks.Task runAsync(string blobKey, CancellationToken ct)
    {
        var blob = await blobStorage.GetIfExistsAsync(BlobStorageFolders.FailedDocumentExpirationsJson, blobKey);
        if (blob == null)
        {
            logger.LogWarning("Dead-letter blob not found: {BlobKey}", blobKey);
            return;
        }

        // The arguments are deserialized and then serialized again rather than copied as raw
        // bytes.
        var args = MultipleDocumentsJobArguments.Deserialize(blob);

        // Cancellation is checked after the read and before any write; the copy, enqueue and
        // delete that follow do not check it.
        ct.ThrowIfCancellationRequested();

        // A fresh key is used for the copy, so the dead-letter key is never reused in the
        // expire-documents folder.
        var newBlobId = Guid.NewGuid().ToString();
        await blobStorage.PutAsync(BlobStorageFolders.ExpireDocumentsJson, newBlobId, args.Serialize());

        jobScheduler.Enqueue<IExpireDocumentJob>(j => j.RunExpireDocumentAsync(newBlobId, JobCancellationToken.Null, null));

        // Deleting last means that a failure in the copy or the enqueue leaves the dead-letter
        // blob in place for another attempt.
        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.FailedDocumentExpirationsJson, blobKey);

        logger.LogInformation("Re-enqueued expiration job for dead-letter blob {BlobKey} with {DocumentsCount} document(s)", blobKey, args.DocumentIds.Count);
    }
}
