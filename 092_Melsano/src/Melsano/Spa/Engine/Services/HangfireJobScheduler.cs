using System.Linq.Expressions;
using Hangfire;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Schedules jobs with Hangfire.
/// </summary>
public class HangfireJobScheduler : IJobScheduler
{
    private readonly IBackgroundJobClient backgroundJobClient;
    private readonly IRecurringJobManager recurringJobManager;

    public HangfireJobScheduler(IBackgroundJobClient backgroundJobClient, IRecurringJobManager recurringJobManager)
    {
        this.backgroundJobClient = backgroundJobClient;
        this.recurringJobManager = recurringJobManager;
    }

    public string Enqueue<T>(Expression<Func<T, Task>> methodCall) => backgroundJobClient.Enqueue(methodCall);

    public string Schedule<T>(Expression<Func<T, Task>> methodCall, TimeSpan delay) => backgroundJobClient.Schedule(methodCall, delay);

    public string Schedule<T>(Expression<Func<T, Task>> methodCall, DateTimeOffset enqueueOn) => backgroundJobClient.Schedule(methodCall, enqueueOn);

    public void AddOrUpdateRecurring<T>(string recurringJobId, Expression<Func<T, Task>> methodCall, string cronExpression, TimeZoneInfo? timeZone = null, string? queue = null)
    {
        var options = new RecurringJobOptions { TimeZone = timeZone ?? TimeZoneInfo.Utc };
        if (queue != null)
        {
            recurringJobManager.AddOrUpdate(recurringJobId, queue, methodCall, cronExpression, options);
        }
        else
        {
            recurringJobManager.AddOrUpdate(recurringJobId, methodCall, cronExpression, options);
        }
    }

    public void RemoveRecurringIfExists(string recurringJobId) => recurringJobManager.RemoveIfExists(recurringJobId);
}

/// <summary>
/// The engine's recurring jobs, under the ids of <see cref="RecurringJobs"/>.
/// </summary>
public static class EngineJobSchedulerExtensions
{
    public static void ScheduleCleanupBlobStoragesJob(this IJobScheduler scheduler, EngineJobScheduleConfig schedules)
        => scheduler.AddOrUpdateRecurring<ICleanupBlobStoragesJob>(RecurringJobs.CleanupBlobStorages.ToString(), j => j.RunAsync(JobCancellationToken.Null), schedules.CleanupBlobStorages);

    public static void CancelCleanupBlobStoragesJob(this IJobScheduler scheduler)
        => scheduler.RemoveRecurringIfExists(RecurringJobs.CleanupBlobStorages.ToString());

    public static void ScheduleSubscriptionsSyncJob(this IJobScheduler scheduler, EngineJobScheduleConfig schedules)
        => scheduler.AddOrUpdateRecurring<ISyncSubscriptionsJob>(RecurringJobs.SyncSubscriptions.ToString(), j => j.RunAsync(JobCancellationToken.Null), schedules.SyncSubscriptions);

    public static void CancelSubscriptionsSyncJob(this IJobScheduler scheduler)
        => scheduler.RemoveRecurringIfExists(RecurringJobs.SyncSubscriptions.ToString());
}
