/*
 * Deletes stored payment gateway operations older than a configured number of days, in batches.
 * RunAsync passes the work to the base job runner, which calls runAsync with a plain cancellation
 * token. runAsync reads the retention setting and works out a UTC cutoff. It then calls the
 * repository until a batch comes back smaller than the batch size, and logs the total once at the
 * end.
 */
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class PaymentGatewayOperationCleanupJob : BaseJob, IPaymentGatewayOperationCleanupJob
{
    /// <summary>
    /// Caps each delete call and also ends the loop: a batch that returns fewer rows than this is
    /// taken to mean no older rows remain.
    /// </summary>
    private const int BatchSize = 500;
    private readonly ILogger<PaymentGatewayOperationCleanupJob> logger;
    private readonly PaymentGatewayOperationRepository repository;
    private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
    private readonly ITimeService timeService;

    public PaymentGatewayOperationCleanupJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ILogger<PaymentGatewayOperationCleanupJob> logger,
        PaymentGatewayOperationRepository repository,
        IPaymentGatewaySettingsProvider paymentGatewaySettings,
        ITimeService timeService)
        : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.repository = repository;
        this.paymentGatewaySettings = paymentGatewaySettings;
        this.timeService = timeService;
    }

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await base.RunAsync("PaymentGatewayOperationCleanupJob", ct, runAsync);
    }

    private async Task runAsync(CancellationToken ct)
    {
        var retentionDays = paymentGatewaySettings.Get().General.OperationHistoryRetentionDays;
        // A retention of zero or less turns the cleanup off, so nothing is deleted and nothing is
        // logged.
        if (retentionDays <= 0)
        {
            return;
        }

        // For example, with 90 retention days, rows older than 90 days before the current UTC time
        // are removed.
        var cutoff = timeService.GetDateNow().UtcDateTime.AddDays(-retentionDays);
        var totalDeleted = 0;
        int deletedCount;
        do
        {
            // Cancellation is checked only between batches, so batches already deleted stay
            // deleted.
            ct.ThrowIfCancellationRequested();
            // With 1,200 old rows the calls return 500, 500 and 200, and the loop stops after the
            // third. An exact multiple such as 1,000 needs one extra call that returns 0.
            deletedCount = await repository.DeleteOlderThanAsync(cutoff, BatchSize, ct);
            totalDeleted += deletedCount;
        }
        while (deletedCount == BatchSize);

        logger.LogInformation("Deleted {DeletedCount} payment gateway operation(s) older than {RetentionDays} day(s)", totalDeleted, retentionDays);
    }
}
