/*
 * Runs invoice processing in a loop until the token is cancelled, waiting a randomized standby
 * first and after every failed cycle. Each cycle gets a fresh DI scope and resolves a
 * ScopedInvoiceProcessor there. The cycle is initialized with this instance and run under a token
 * that fires on outer cancellation or on a per-cycle timeout. Configuration is read again on every
 * cycle and every standby.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Invoicing;

/// <summary>
/// The entity responsible for calculating fees and generating the respective invoices.
/// </summary>
public class InvoiceProcessor
{
    private ILogger<InvoiceProcessor> logger;
    private IOptions<InvoicingConfig> config;
    private IServiceProvider serviceProvider;
    /// <summary>
    /// New per instance and included in every log line, so log entries from concurrent processors
    /// can be told apart.
    /// </summary>
    public readonly Guid Id;

    public InvoiceProcessor(ILogger<InvoiceProcessor> logger, IOptions<InvoicingConfig> config, IServiceProvider serviceProvider)
    {
        this.logger = logger;
        this.config = config;
        this.serviceProvider = serviceProvider;
        Id = Guid.NewGuid();
    }

    public async Task RunAsync(CancellationToken ct)
    {
        // The standby wait also comes before the first cycle. A cancellation during any standby
        // wait makes Task.Delay throw out of RunAsync, since neither wait is inside the try.
        await StandByAsync(ct);
        while (!ct.IsCancellationRequested)
        {
            try
            {
                logger.LogInformation("Starting processing cycle on InvoiceProcessor: {InvoiceProcessorId}", Id);
                // The scope, and the engine resolved from it, is disposed at the end of every
                // iteration, so scoped services never outlive one cycle.
                using var scope = serviceProvider.CreateScope();
                var processingCycleBaseTimeout = config.Value.ProcessingCycleTimeout;
                var processingCycleMaxTimes = config.Value.MaxProcessingCyclesPerSubscription;
                // The budget allows one base timeout plus one per allowed cycle. For example, a
                // base of 30s with MaxProcessingCyclesPerSubscription 4 gives 30s * 5 = 150s.
                var timeout = processingCycleBaseTimeout * (1 + processingCycleMaxTimes);
                using var timeoutCts = new CancellationTokenSource(timeout);
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
                var engine = scope.ServiceProvider.GetRequiredService<ScopedInvoiceProcessor>();
                // Init must run before RunAsync so the engine has its owning processor.
                engine.Init(this);
                await engine.RunAsync(cts.Token);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An unhandled exception occurred on InvoiceProcessor: {InvoiceProcessorId}", Id);
                // Only failures back off; after a cycle that returns normally the loop starts the
                // next one at once.
                await StandByAsync(ct);
            }
        }
    }

    public async Task StandByAsync(CancellationToken ct)
    {
        // The wait is the base interval plus a uniform fraction in [0, 1) of the random interval.
        // For example, a base of 10s, a random interval of 5s and NextDouble 0.4 give 12s.
        var waitTime = config.Value.ProcessingStandbyBaseInterval + Random.Shared.NextDouble() * config.Value.ProcessingStandbyRandomInterval;
        logger.LogInformation("Standing by for {StandbyTimeMS}ms on InvoiceProcessor: {InvoiceProcessorId}", (long)waitTime.TotalMilliseconds, Id);
        await Task.Delay(waitTime, ct);
    }
}
