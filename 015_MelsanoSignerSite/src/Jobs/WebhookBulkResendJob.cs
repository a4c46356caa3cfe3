/*
 * Hangfire job that runs WebhookService.BulkResendAsync for one subscription inside BaseJob's
 * RunAsync wrapper, passing the wrapper's cancellation token through.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class WebhookBulkResendJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, WebhookService webhookService)
    : BaseJob(loggerFactory, executionLocator), IWebhookBulkResendJob
{
    public async Task RunAsync(Guid subscriptionId, WebhookBulkResendArgs args, IJobCancellationToken ct)
    {
        // The description is a fixed name, so neither the subscription id nor the arguments appear
        // in it.
        await RunAsync("WebhookBulkResendJob", ct, token => webhookService.BulkResendAsync(subscriptionId, args, token), true);
    }
}
