/*
 * Moves webhook settings out of the legacy settings blob for every subscription that still has
 * one. It fetches subscription ids in batches of 200, loads each subscription and asks
 * WebhookService to import it. Each subscription counts as imported or kept, and the totals are
 * logged at the end. The work runs through BaseJob under the job's name, with Hangfire's
 * cancellation token passed in as a plain CancellationToken.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

#region classes

public class WebhookSettingsImportJob : BaseJob, IWebhookSettingsImportJob
{
    #region attributes

    private const int BatchSize = 200;

    private readonly ILogger<WebhookSettingsImportJob> logger;
    private readonly WebhookRepository webhookRepository;
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly WebhookService webhookService;

    #endregion attributes

    #region constructors

    public WebhookSettingsImportJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, ILogger<WebhookSettingsImportJob> logger,
        WebhookRepository webhookRepository, SubscriptionRepository subscriptionRepository, WebhookService webhookService)
        : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.webhookRepository = webhookRepository;
        this.subscriptionRepository = subscriptionRepository;
        this.webhookService = webhookService;
    }

    #endregion constructors

    #region methods

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await RunAsync(nameof(WebhookSettingsImportJob), ct, async (cancellationToken) => await runAsync(cancellationToken), true);
    }

    private async Task runAsync(CancellationToken ct)
    {
        var imported = 0;
        var kept = 0;

        while (true)
        {
            // Cancellation is checked once per batch, so a batch already fetched is finished
            // before the job stops.
            ct.ThrowIfCancellationRequested();

            // Only kept subscriptions are skipped, because imported ones are expected to drop out
            // of the legacy query. For example, if 150 of the first 200 are imported and 50 kept,
            // the next query starts at offset 50. If imported rows stayed in the result, they
            // would be fetched again.
            var ids = await webhookRepository.SelectSubscriptionIdsWithLegacySettingsAsync(kept, BatchSize);

            // An empty batch is the loop's only normal exit.
            if (ids.Count == 0) break;

            foreach (var id in ids)
            {
                var subscription = await subscriptionRepository.SelectByIdAsync(id, true, false);

                if (await webhookService.ImportLegacySettingsAsync(subscription)) imported++;
                else kept++;
            }
        }

        logger.LogInformation("Imported the webhook settings of {SubscriptionCount} subscription(s) into the database; {KeptCount} kept their settings blob", imported, kept);
    }

    #endregion methods
}

#endregion classes
