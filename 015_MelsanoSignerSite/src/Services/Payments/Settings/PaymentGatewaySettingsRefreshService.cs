using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Payments.Settings
{
    /// <summary>
    /// Keeps the payment gateway settings current on every server by reloading them on a fixed schedule.
    /// Failures are logged and do not stop later refreshes.
    /// </summary>
    public class PaymentGatewaySettingsRefreshService : BackgroundService
    {
        /// <summary>
        /// Five minutes between reloads. The first tick of PeriodicTimer comes one interval after
        /// ExecuteAsync starts, so StartAsync covers the gap.
        /// </summary>
        public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(5);

        private readonly IPaymentGatewaySettingsProvider provider;
        private readonly ILogger<PaymentGatewaySettingsRefreshService> logger;

        // Failure log dedupe, so a refresh that keeps failing the same way is not logged in full every time.
        private string lastFailure;
        /// <summary>
        /// Starts out empty, so a first refresh with everything readable logs nothing, and the
        /// "readable again" message appears only after an earlier failure.
        /// </summary>
        private IReadOnlyList<string> lastInvalidKeys = Array.Empty<string>();

        public PaymentGatewaySettingsRefreshService(IPaymentGatewaySettingsProvider provider,
                                                    ILogger<PaymentGatewaySettingsRefreshService> logger)
        {
            this.provider = provider;
            this.logger = logger;
        }

        // Reloaded before the host starts taking traffic, so a server never serves under its options defaults
        // for the first interval of its life.
        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            // RefreshOnceAsync swallows every failure except cancellation, so a bad database or
            // setting row at startup is only logged and never stops the host from starting.
            await RefreshOnceAsync(cancellationToken);
            await base.StartAsync(cancellationToken);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(RefreshInterval);
            // Each refresh is awaited before the next wait, so two refreshes never run at once.
            // Stopping the host cancels the wait and ends the loop.
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                await RefreshOnceAsync(stoppingToken);
            }
        }

        public async Task RefreshOnceAsync(CancellationToken ct = default)
        {
            try
            {
                await provider.RefreshAsync(ct);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                reportFailure(ex);
                return;
            }

            // Logged once on the first success after a failure, then cleared so the next failure
            // is logged in full again.
            if (lastFailure != null)
            {
                logger.LogInformation("Payment gateway settings refreshed again after failing with: {Failure}", lastFailure);
                lastFailure = null;
            }

            // A missing snapshot or sources object counts as no invalid keys.
            reportInvalidKeys(provider.Get()?.Sources?.InvalidKeys ?? Array.Empty<string>());
        }

        private void reportFailure(Exception ex)
        {
            // Two failures count as the same when both the exception type and the message match,
            // for example "System.TimeoutException: ..." twice in a row.
            var failure = ex.GetType().FullName + ": " + ex.Message;
            if (failure == lastFailure)
            {
                // Repeats are logged without the stack trace and at a lower level.
                logger.LogWarning("Error refreshing payment gateway settings (still failing): {Failure}", failure);
                return;
            }

            logger.LogError(ex, "Error refreshing payment gateway settings");
            lastFailure = failure;
        }

        private void reportInvalidKeys(IReadOnlyList<string> invalidKeys)
        {
            // The comparison is order-sensitive. The same keys in another order count as a change
            // and are logged again.
            if (invalidKeys.SequenceEqual(lastInvalidKeys))
            {
                return;
            }

            if (invalidKeys.Any())
            {
                logger.LogError("Stored payment gateway settings {InvalidKeys} could not be read; the server configuration applies to them",
                                string.Join(", ", invalidKeys));
            }
            else
            {
                logger.LogInformation("All stored payment gateway settings are readable again");
            }

            lastInvalidKeys = invalidKeys;
        }
    }
}
