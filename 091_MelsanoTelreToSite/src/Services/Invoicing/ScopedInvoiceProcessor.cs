/*
 * Runs one round of invoicing for a single subscription on behalf of an InvoiceProcessor. It
 * claims a due subscription by saving the processor id and a lock date. It then calls
 * InvoiceService in timed cycles until the result reports completion or the cycle limit is hit,
 * refreshing the lock between cycles, and clears the lock at the end. Init must be called before
 * RunAsync, because every lock check and log entry uses the processor's id. A conflicting save
 * detaches the subscription and throws ConcurrentEntityResourceAccessException.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Invoicing;

public class ScopedInvoiceProcessor
{
    private ITimeProvider _timeProvider;
    private ILogger<ScopedInvoiceProcessor> _logger;
    private IOptions<InvoicingConfig> _config;
    private AppDbContext _dbContext;
    private InvoiceService _invoiceService;
    /// <summary>
    /// Set only through Init; it stays null until then.
    /// </summary>
    private InvoiceProcessor processor;

    public ScopedInvoiceProcessor(ITimeProvider timeProvider, ILogger<ScopedInvoiceProcessor> logger, IOptions<InvoicingConfig> config, AppDbContext dbContext, InvoiceService service)
    {
        _timeProvider = timeProvider;
        _logger = logger;
        _config = config;
        _dbContext = dbContext;
        _invoiceService = service;
    }

    public void Init(InvoiceProcessor processor)
    {
        this.processor = processor;
    }

    public async Task RunAsync(CancellationToken ct)
    {
        // Acquisition sits outside the try, so its errors, including a lost concurrency race,
        // reach the caller.
        var subscription = await acquireNextSubscriptionToProcessAsync(ct);
        if (subscription == null)
        {
            _logger.LogInformation("No subscription to process for InvoiceProcessor: {InvoiceProcessorId}", processor.Id);
            await processor.StandByAsync(ct);
            return;
        }

        try
        {
            // If processing throws, the release below is skipped and only logged. The lock then
            // stays until ProcessingLockTimeout passes, after which another processor can claim
            // the subscription.
            await processSubscriptionAsync(subscription, ct);
            await releaseLockAsync(subscription, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing invoices for Susbscription {SubscriptionId} on InvoiceProcessor: {InvoiceProcessorId}", subscription.Id, processor.Id);
        }
    }

    private async Task processSubscriptionAsync(Subscription subscription, CancellationToken ct)
    {
        _logger.LogInformation("Processing invoices for subscription {SubscriptionId} on InvoiceProcessor: {InvoiceProcessorId}", subscription.Id, processor.Id);
        var gracePeriod = _config.Value.GracePeriod;
        // Computed once and reused for every cycle: with now at 12:00 and a ten-minute grace
        // period, each cycle gets 11:50.
        var timeReference = _timeProvider.Now - gracePeriod;
        var cycleTimeout = _config.Value.ProcessingCycleTimeout;
        var cycles = 0;
        while(cycles < _config.Value.MaxProcessingCyclesPerSubscription)
        {
            // Each cycle gets a fresh timeout, linked with the outer token, so one slow cycle is
            // cancelled without using up the budget of later cycles.
            using var timeoutCts = new CancellationTokenSource(cycleTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
            var cyCt = linkedCts.Token;
            var result = await _invoiceService.ProcessSubscriptionInvoicingCycleAsync(subscription, timeReference, cyCt);

            if (result.Complete)
            {
                break;
            }

            // The lock is renewed with the outer token, not the cycle token, so a cycle timeout
            // does not cancel the renewal. Renewing keeps the lock date from looking expired to
            // other processors.
            await updateLockAsync(subscription, ct);
            cycles++;
        }
    }

    private async Task<Subscription?> acquireNextSubscriptionToProcessAsync(CancellationToken ct)
    {
        // With a one-hour ProcessingInterval, only subscriptions whose last completed run is more
        // than an hour old qualify. They must also be unlocked or hold a lock older than
        // ProcessingLockTimeout, and the one with the oldest lock date is taken first.
        var expiredLocksDate = _timeProvider.Now - _config.Value.ProcessingLockTimeout;
        var processingCutoffDate = _timeProvider.Now - _config.Value.ProcessingInterval;
        var subscriptionToProcess = await _dbContext.Subscriptions
            .Where(s => s.LastInvoicingCompleteDateUtc < processingCutoffDate.UtcDateTime)
            .Where(s => s.LastInvoicingLockId == null || s.LastInvoicingLockDateUtc < expiredLocksDate.UtcDateTime)
            .OrderBy(s => s.LastInvoicingLockDateUtc)
            .FirstOrDefaultAsync(ct);

        if (subscriptionToProcess == null) 
        {
            return null;
        };

        // The claim becomes final only when updateLockAsync saves it. If another processor saved
        // first, the concurrency check throws instead.
        subscriptionToProcess.LastInvoicingLockId = processor.Id;
        await updateLockAsync(subscriptionToProcess, ct);
        return subscriptionToProcess;
    }

    private async Task updateLockAsync(Subscription subscription, CancellationToken ct)
    {
        if (subscription.LastInvoicingLockId != processor.Id)
        {
            throw new InvalidOperationException($"Trying to update invalid lock for Subscription {subscription.Id}");
        }

        subscription.LastInvoicingLockDate = _timeProvider.Now;
        await updateWithConcurrencyCheckAsync(subscription, ct);
    }
    private async Task releaseLockAsync(Subscription subscription, CancellationToken ct)
    {
        if (subscription.LastInvoicingLockId != processor.Id)
        {
            throw new InvalidOperationException($"Trying to release invalid lock for Subscription {subscription.Id}");
        }

        // Only the id is cleared; the lock date is left as it was.
        subscription.LastInvoicingLockId = null;
        await updateWithConcurrencyCheckAsync(subscription, ct);
    }

    private async Task updateWithConcurrencyCheckAsync(Subscription subscription, CancellationToken ct)
    {
        try
        {
            await _dbContext.SaveChangesAsync(ct);
        }
        catch (DbUpdateConcurrencyException)
        {
            // Detaching drops the stale tracked copy, so later saves on this context do not retry
            // the conflicting change.
            _dbContext.Entry(subscription).State = EntityState.Detached;
            throw new ConcurrentEntityResourceAccessException(subscription.Id);
        }
    }
}
