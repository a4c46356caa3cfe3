/*
 * Hangfire job that re-queues a failed document-expiration batch kept as a dead-letter blob. It
 * reads the blob from the FailedDocumentExpirationsJson folder and stores its arguments under a
 * fresh GUID key in ExpireDocumentsJson. It then enqueues
 * IExpireDocumentJob.RunExpireDocumentAsync with that key, and only after that deletes the
 * dead-letter blob.
 */
using Hangfire;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Job to reprocess failed document expirations
    /// </summary>
    public class ReprocessFailedDocumentExpirationsJob : BaseJob, IReprocessFailedDocumentExpirationsJob
    {
        private BlobStorage blobStorage;
        private IJobScheduler jobScheduler;
        private readonly ILogger<ReprocessFailedDocumentExpirationsJob> logger;

        public ReprocessFailedDocumentExpirationsJob(BlobStorage blobStorage, IJobScheduler jobScheduler, ILoggerFactory loggerFactory, IExecutionLocator executionLocator) : base(loggerFactory, executionLocator)
        {
            this.blobStorage = blobStorage;
            this.jobScheduler = jobScheduler;
            logger = loggerFactory.CreateLogger<ReprocessFailedDocumentExpirationsJob>();
        }

        #region jobs
        /// <summary>
        /// Reprocess failed document expirations
        /// </summary>
        public async Task RunAsync(string blobKey, IJobCancellationToken jct)
        {
            await base.RunAsync($"Reprocess failed document expirations for blob {blobKey}", jct, ct => runAsync(blobKey, ct)
            );
        }
        #endregion
        #region privates

        private async Task runAsync(string blobKey, CancellationToken ct)
        {
            var blobData = await blobStorage.GetIfExistsAsync(BlobStorageFolders.FailedDocumentExpirationsJson, blobKey);

            // A missing blob, for example one that an earlier run of this job already reprocessed
            // and deleted, only logs a warning and ends the run.
            if (blobData == null)
            {
                logger.LogWarning("Dead-letter blob not found: {BlobKey}", blobKey);
                return;
            }

            var args = MultipleDocumentsJobArguments.Deserialize(blobData);

            // Checked before any write, so a cancelled run leaves the dead-letter blob in place
            // and enqueues nothing.
            ct.ThrowIfCancellationRequested();

            var newBlobId = Guid.NewGuid().ToString();

            // The put comes before the enqueue so the expire job finds its blob. The delete comes
            // last, so if storing or enqueuing throws, the dead-letter blob survives for another
            // attempt.
            await blobStorage.PutAsync(BlobStorageFolders.ExpireDocumentsJson, newBlobId, args.Serialize());
            jobScheduler.Enqueue<IExpireDocumentJob>(j => j.RunExpireDocumentAsync(newBlobId, JobCancellationToken.Null, null));
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.FailedDocumentExpirationsJson, blobKey);

            logger.LogInformation(
                "Re-enqueued expiration job for dead-letter blob {BlobKey} with {DocumentsCount} document(s)",
                blobKey, args.DocumentIds.Count);
        }
        #endregion
    }
}
