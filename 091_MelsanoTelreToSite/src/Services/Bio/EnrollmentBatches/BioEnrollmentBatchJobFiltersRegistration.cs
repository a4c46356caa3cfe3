using Hangfire;
using Microsoft.Extensions.Hosting;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     Registers <see cref="BioEnrollmentBatchFailureStateFilter" /> as a Hangfire global job filter when the
///     application starts. All instances in a process share one atomic flag, so the filter is registered
///     only once.
/// </summary>
public class BioEnrollmentBatchJobFiltersRegistration : IHostedService
{
    /// <summary>
    /// Kept only to build the filter, which needs the root scope factory rather than a request
    /// scope.
    /// </summary>
    private IServiceScopeFactory serviceScopeFactory;
    private ILoggerFactory loggerFactory;
    /// <summary>
    /// Static so that several hosted-service instances in one process add the filter to
    /// GlobalJobFilters only once.
    /// </summary>
    private static int registered;

    public BioEnrollmentBatchJobFiltersRegistration(IServiceScopeFactory serviceScopeFactory,
        ILoggerFactory loggerFactory)
    {
        this.serviceScopeFactory = serviceScopeFactory;
        this.loggerFactory = loggerFactory;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Exchange sets the flag and returns its old value atomically, so only the first caller
        // sees 0 and registers.
        if (Interlocked.Exchange(ref registered, 1) == 0)
        {
            GlobalJobFilters.Filters.Add(new BioEnrollmentBatchFailureStateFilter(serviceScopeFactory, loggerFactory),
                BioEnrollmentBatchFailureStateFilter.Order);
            loggerFactory.CreateLogger<BioEnrollmentBatchJobFiltersRegistration>()
                .LogInformation(
                    "Enrollment batch job filters registered (failed-job suspension, order {Order})",
                    BioEnrollmentBatchFailureStateFilter.Order);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The filter stays registered on stop: GlobalJobFilters is process-wide and the flag is never
    /// reset.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
