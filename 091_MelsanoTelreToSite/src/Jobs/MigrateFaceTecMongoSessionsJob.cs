/*
 * Runs one time-boxed pass of the FaceTec Mongo migration service as a Hangfire job. The service
 * gets a soft deadline and a token that is hard-cancelled later. Cancellation and errors are
 * logged and never rethrown, so the job itself ends without failing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Jobs
{
    /// <summary>
    /// Migrates FaceTec sessions from Mongo
    /// </summary>
    public class MigrateFaceTecMongoSessionsJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ITimeProvider timeProvider,
        IOptions<BioConfig> bioConfig,
        FaceTecMongoMigrationService faceTecMongoMigrationService) : BaseJob(loggerFactory, executionLocator)
    {
        private readonly ITimeProvider timeProvider = timeProvider;
        private readonly IOptions<BioConfig> bioConfig = bioConfig;
        private readonly FaceTecMongoMigrationService faceTecMongoMigrationService = faceTecMongoMigrationService;
        /// <summary>
        /// Gap between the soft deadline given to the service and the hard cancellation at
        /// executionLimit.
        /// </summary>
        private readonly TimeSpan executionLimitSafeBuffer = TimeSpan.FromSeconds(10);
        private readonly TimeSpan executionLimit = TimeSpan.FromSeconds(170);

        [CustomDisableConcurrentExecution(179)]
        public Task RunAsync(IJobCancellationToken jct)
        {
            return base.RunAsync(null, jct, (ct) => runAsync(ct), false);
        }

        private async Task runAsync(CancellationToken jobCt)
        {
            // The token fires when Hangfire cancels the job or when 170 seconds have passed,
            // whichever comes first.
            using var innerCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(jobCt, new CancellationTokenSource(executionLimit).Token);
            // Soft deadline is now plus 170 − 10 = 160 seconds, so the service can stop on its own
            // before the hard cancel.
            var executionLimitWithSafeBuffer = timeProvider.Now.Add(executionLimit - executionLimitSafeBuffer);
            var config = bioConfig.Value.FaceTecMongoMigration;

            try
            {
                await faceTecMongoMigrationService.RunAsync(config, executionLimitWithSafeBuffer, innerCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is treated as an expected interruption and logged only as a
                // warning.
                Logger.LogWarning("Mongo migration for subscription {SubscriptionId} was interrupted", config.SubscriptionId);
            }
            catch (Exception ex)
            {
                // Any other exception is logged and swallowed rather than propagated to Hangfire.
                Logger.LogError(ex, "Mongo migration error occurred for subscription {config.SubscriptionId}", config.SubscriptionId);
            }
        }
    }       
}
