using Hangfire;
using Melsano.Signer.Site.Classes;
using DisableConcurrentExecutionAttribute = Melsano.Signer.Site.Jobs.Filters.DisableConcurrentExecutionAttribute;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Low)]
public interface IWebhookBulkResendJob
{
    /// <summary>
    /// {0} is filled from subscriptionId, the first argument, so reordering the parameters changes
    /// the lock key.
    /// </summary>
    [AutomaticRetry(Attempts = 0)]
    // 30-second timeout for lock acquisition.
    // This lock prevents the bulk job from running twice simultaneously for the same subscription.
    [DisableConcurrentExecution("webhook-bulk-resend:{0}", timeoutInSeconds: 30)]
    Task RunAsync(Guid subscriptionId, WebhookBulkResendArgs args, IJobCancellationToken ct);
}
