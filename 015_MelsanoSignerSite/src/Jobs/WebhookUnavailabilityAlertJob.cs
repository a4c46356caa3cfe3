/*
 * Hangfire job that sends webhook unavailability alerts. All of the work is left to
 * WebhookService; the job only runs it through BaseJob under its own name, with Hangfire's
 * cancellation token passed on as a plain CancellationToken.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

#region classes

public class WebhookUnavailabilityAlertJob : BaseJob, IWebhookUnavailabilityAlertJob
{
    #region attributes

    private readonly WebhookService webhookService;

    #endregion attributes

    #region constructors

    public WebhookUnavailabilityAlertJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
        WebhookService webhookService)
        : base(loggerFactory, executionLocator)
    {
        this.webhookService = webhookService;
    }

    #endregion constructors

    #region methods

    public async Task RunAsync(IJobCancellationToken ct)
    {
        // The lambda returns the service's task directly, so BaseJob awaits the alert sending
        // itself and sees any exception it throws.
        await RunAsync(nameof(WebhookUnavailabilityAlertJob), ct, (cancellationToken) => webhookService.SendUnavailabilityAlertsAsync(cancellationToken), true);
    }

    #endregion methods
}

#endregion classes
