/*
 * Removes expired cloud signature sessions in batches of up to 500. For each batch of expired
 * records, the blob stored under each record's id in the session folder is deleted first, then the
 * records are deleted by id. This repeats until a batch comes back short or empty, and the total
 * is logged at the end.
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
	public class CloudSignatureSessionCleanupJob : BaseJob, ICloudSignatureSessionCleanupJob
	{
		private const int BatchSize = 500;

		private readonly ILogger<CloudSignatureSessionCleanupJob> logger;
		private readonly CloudSignatureSessionBlobRepository repository;
		private readonly IBlobStorage<BlobStorageFolders> blobStorage;

		public CloudSignatureSessionCleanupJob(ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			ILogger<CloudSignatureSessionCleanupJob> logger,
			CloudSignatureSessionBlobRepository repository,
			IBlobStorage<BlobStorageFolders> blobStorage)
			: base(loggerFactory, executionLocator)
		{
			this.logger = logger;
			this.repository = repository;
			this.blobStorage = blobStorage;
		}

		public async Task RunAsync(IJobCancellationToken ct) => await base.RunAsync(
			nameof(CloudSignatureSessionCleanupJob),
			ct,
			async (token) => { await runAsync(token); },
			true);

		private async Task runAsync(CancellationToken ct)
		{
			// The cutoff is fixed once, so sessions that expire while the loop runs are left for
			// the next run.
			var cutoff = DateTime.UtcNow;
			var totalDeleted = 0;

			while (true)
			{
				ct.ThrowIfCancellationRequested();

				var batch = await repository.GetExpiredBatchAsync(cutoff, BatchSize);
				if (batch.Count == 0)
				{
					break;
				}

				foreach (var signatureFile in batch)
				{
					// Blobs are deleted before records. If deleting the records then fails, they
					// stay expired and are fetched again on the next run, and the blob delete is
					// simply called again.
					await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.CloudSignatureSessions, signatureFile.Id.ToString());
				}

				await repository.DeleteByIdsAsync(batch.Select(b => b.Id).ToList());

				totalDeleted += batch.Count;

				// A short batch means nothing expired is left. For example, 320 rows end the loop
				// without another query, while exactly 500 needs one more fetch, which returns
				// empty.
				if (batch.Count < BatchSize)
				{
					break;
				}
			}

			logger.LogInformation("Deleted {DeletedCount} expired cloud signature session blob(s)", totalDeleted);
		}
	}
}
