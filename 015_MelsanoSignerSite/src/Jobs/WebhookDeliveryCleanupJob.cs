/*
 * Deletes webhook delivery records older than a configured retention period, along with their
 * stored content blobs. The Hangfire entry point hands off to a loop that pulls expired records in
 * batches of up to 1000. For each batch, it removes the blobs in parallel, giving each chunk its
 * own service scope, and then deletes the records themselves. At the end it logs the total
 * removed.
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class WebhookDeliveryCleanupJob : BaseJob, IWebhookDeliveryCleanupJob
{
    private const int BatchSize = 1000;
    private const int BlobDeletionParallelism = 16;

    private readonly ILogger<WebhookDeliveryCleanupJob> logger;
    private readonly WebhookDeliveryRepository repository;
    private readonly IOptions<AppGeneralConfig> generalConfig;
    private readonly IServiceScopeFactory scopeFactory;

    public WebhookDeliveryCleanupJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ILogger<WebhookDeliveryCleanupJob> logger,
        WebhookDeliveryRepository repository,
        IOptions<AppGeneralConfig> generalConfig,
        IServiceScopeFactory scopeFactory)
        : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.repository = repository;
        this.generalConfig = generalConfig;
        this.scopeFactory = scopeFactory;
    }

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await base.RunAsync("WebhookDeliveryCleanupJob", ct, async innerCt =>
        {
            await this.runAsync(innerCt);
        }, true);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // A retention of zero or less turns cleanup off, and the method returns before the summary
        // log is written.
        int retentionDays = this.generalConfig.Value.WebhookDeliveryRetentionDays;
        if (retentionDays <= 0)
            return;

        DateTime cutoff = DateTime.UtcNow.AddDays(-retentionDays);
        int totalDeleted = 0;
        int selected;

        // Blobs are deleted before rows, so if blob deletion throws, this batch's rows are not
        // deleted. A batch smaller than BatchSize ends the loop, while a full batch triggers
        // another select.
        do
        {
            ct.ThrowIfCancellationRequested();
            WebhookDeliveryRepository.ExpiredBatch batch =
                await this.repository.SelectExpiredBatchAsync(cutoff, BatchSize);
            selected = batch.DeliveryIds.Count;
            if (selected == 0)
                break;

            await this.deleteBlobsAsync(batch.BlobNames, ct);
            totalDeleted += await this.repository.DeleteAsync(batch.DeliveryIds);
        }
        while (selected == BatchSize);

        this.logger.LogInformation(
            "Deleted {DeletedCount} webhook delivery record(s) older than {RetentionDays} days",
            totalDeleted,
            retentionDays);
    }

    private async Task deleteBlobsAsync(List<string> blobNames, CancellationToken ct)
    {
        // Splits the names into about 16 chunks. For example, 1000 names give ceil(62.5) = 63 per
        // chunk, which makes 16 chunks, and 5 names give 1 per chunk, which makes 5 chunks.
        // Math.Max keeps the size at least 1.
        int chunkSize = Math.Max(1, (int)Math.Ceiling(blobNames.Count / (double)BlobDeletionParallelism));
        await Parallel.ForEachAsync(blobNames.Chunk(chunkSize), ct, async (chunk, token) =>
        {
            using IServiceScope scope = this.scopeFactory.CreateScope();
            // Each chunk resolves its own repository from a new scope, so parallel tasks never
            // share one scoped instance. Names within a chunk are deleted one after another.
            WebhookDeliveryRepository scopedRepository = scope.ServiceProvider.GetRequiredService<WebhookDeliveryRepository>();
            foreach (string blobName in chunk)
            {
                token.ThrowIfCancellationRequested();
                await scopedRepository.DeleteContentIfExistsAsync(blobName);
            }
        });
    }
}
