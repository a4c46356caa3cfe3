/*
 * Removes expired cloud signature sessions in batches of up to 500. Each pass reads a batch of
 * expired records from the repository, deletes each record's blob from the session folder (named
 * by its Id), then deletes the records themselves. It loops until a batch comes back empty or
 * short, then logs the total. It runs through the BaseJob wrapper, which supplies the cancellation
 * token checked before each pass.
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class CloudSignatureSessionCleanupJob : BaseJob, ICloudSignatureSessionCleanupJob
{
    private const int BatchSize = 500;

    private readonly ILogger<CloudSignatureSessionCleanupJob> logger;
    private readonly CloudSignatureSessionBlobRepository repository;
    private readonly Melsano.Commons.BlobStorage.IBlobStorage<BlobStorageFolders> blobStorage;

    public CloudSignatureSessionCleanupJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
        ILogger<CloudSignatureSessionCleanupJob> logger, CloudSignatureSessionBlobRepository repository, Melsano.Commons.BlobStorage.IBlobStorage<BlobStorageFolders> blobStorage)
        : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.repository = repository;
        this.blobStorage = blobStorage;
    }

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await base.RunAsync("CloudSignatureSessionCleanupJob", ct, runAsync, true);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // The cutoff is fixed once, so sessions that expire while the job runs are left for the
        // next run. This also keeps the loop from chasing a moving target.
        var cutoff = DateTime.UtcNow;
        var totalDeleted = 0;

        while (true)
        {
            ct.ThrowIfCancellationRequested();

            // No offset is passed, so progress depends on the previous batch's records having been
            // deleted before this query runs again.
            var batch = await repository.GetExpiredBatchAsync(cutoff, BatchSize);

            if (batch.Count == 0)
                break;

            foreach (var blob in batch)
            {
                // Blobs are deleted before their records. If a blob delete throws, the records
                // survive and a later run retries them. DeleteIfExistsAsync does not fail on a
                // blob that is already gone.
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.CloudSignatureSessions, blob.Id.ToString());
            }

            await repository.DeleteByIdsAsync(batch.Select(b => b.Id).ToList());

            totalDeleted += batch.Count;

            // A short batch means nothing is left. For example, 1,200 expired sessions give passes
            // of 500, 500 and 200, and the loop stops after the third with totalDeleted = 1200.
            if (batch.Count < BatchSize)
                break;
        }

        logger.LogInformation("Deleted {DeletedCount} expired cloud signature session blob(s)", totalDeleted);
    }
}
