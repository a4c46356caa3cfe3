/*
 * Registers the job classes as scoped services and sets up the recurring jobs. AddJobs lets the
 * job host resolve each job type when a queued call runs. ScheduleRecurringJobs adds or updates
 * three recurring entries, each keyed by a RecurringJobs member name and timed by its own
 * JobScheduleConfig schedule.
 */
using Hangfire;
using Melsano.Amplia.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Amplia.Site.Jobs
{


public static class JobsStartup
{

	/// <summary>
	/// Adds Amplia jobs, which must be run by the Hangfire Service.
	/// </summary>
	public static IServiceCollection AddJobs(this IServiceCollection services)
	{
		// Only the CRL check job is registered behind an interface. The others resolve by concrete
		// class, matching the typed lambdas their Enqueue helpers pass to the scheduler.
		services.AddScoped<ICheckCrlJob, CheckCrlJob>();
		services.AddScoped<CheckCrlsJob>();
		services.AddScoped<IssueCrlJob>();
		services.AddScoped<PropagateCACertificateJob>();
		services.AddScoped<PropagateCrlJob>();
		services.AddScoped<PurgeKeyJob>();
        services.AddScoped<CleanupUsedOtpsJob>();
        services.AddScoped<SendWebhookNotificationJob>();
        services.AddScoped<CleanupIssueSessionJob>();
        services.AddScoped<PurgeKeyStorePartitionJob>();
        services.AddScoped<CheckStaleManagedCertificatesJob>();
		return services;
	}


	public static void ScheduleRecurringJobs(IJobScheduler jobScheduler, JobScheduleConfig jobSchedules)
    {
        // The recurring key is the enum member's name, so renaming a member creates a new
        // recurring entry.
        jobScheduler.AddOrUpdateRecurring<CheckCrlsJob>(
            RecurringJobs.CheckCrls.ToString(),
            (CheckCrlsJob j)
            => j.RunAsync(JobCancellationToken.Null),
            jobSchedules.CrlCheck);

        jobScheduler.AddOrUpdateRecurring<CleanupUsedOtpsJob>(
            RecurringJobs.CleanupUsedOtps.ToString(),
            (CleanupUsedOtpsJob j)
            => j.RunAsync(JobCancellationToken.Null),
            jobSchedules.CleanupUsedOtps);

        // The schedule is read from the CheckExpiredManagedCertificatesJob setting, whose name
        // differs from the job's own.
        jobScheduler.AddOrUpdateRecurring<CheckStaleManagedCertificatesJob>(
            RecurringJobs.CheckStaleManagedCertificates.ToString(),
            (CheckStaleManagedCertificatesJob j)
            => j.RunAsync(JobCancellationToken.Null),
            jobSchedules.CheckExpiredManagedCertificatesJob);
    }
}


} // namespace
