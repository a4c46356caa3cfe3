using System.Linq.Expressions;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Jobs;

public static class JobsExtensions
{
    public static void Enqueue(this IJobScheduler jobScheduler, Notification n)
    {
        // With no delay the notification is queued to run now; otherwise it runs after
        // ScheduleDelay.
        if(n.ScheduleDelay == null)
            jobScheduler.Enqueue<INotifyJob>(j => j.RunAsync(n.Id, Hangfire.JobCancellationToken.Null, null));
        else
            jobScheduler.Schedule<INotifyJob>(j => j.RunAsync(n.Id, Hangfire.JobCancellationToken.Null, null), n.ScheduleDelay.Value);
    }

    /// <summary>
    /// Schedules each of the job types for up to count of the ids, one after the other delay apart,
    /// unless jobs of those types are still waiting in Hangfire (enqueued, scheduled or processing):
    /// the previous batch drains first. Each type is run through its RunAsync(int id, IJobCancellationToken).
    /// </summary>
    public static Task ScheduleManyIfNotHasJobsInQueueAsync(this IJobScheduler jobScheduler, IEnumerable<int> ids, List<Type> jobTypes, int count, TimeSpan delay)
    {
        var monitoring = Hangfire.JobStorage.Current.GetMonitoringApi();
        bool waiting(Hangfire.Common.Job job) => job != null && jobTypes.Contains(job.Type);
        if (monitoring.ScheduledJobs(0, int.MaxValue).Any(j => waiting(j.Value.Job))
            || monitoring.ProcessingJobs(0, int.MaxValue).Any(j => waiting(j.Value.Job))
            || monitoring.Queues().Any(q => monitoring.EnqueuedJobs(q.Name, 0, int.MaxValue).Any(j => waiting(j.Value.Job))))
        {
            return Task.CompletedTask;
        }

        var schedule = typeof(IJobScheduler).GetMethods().Single(m => m.Name == nameof(IJobScheduler.Schedule) && m.GetParameters()[1].ParameterType == typeof(TimeSpan));
        foreach (var type in jobTypes)
        {
            var run = type.GetMethod("RunAsync", [typeof(int), typeof(Hangfire.IJobCancellationToken)]);
            var job = Expression.Parameter(type, "j");
            var i = 0;
            foreach (var id in ids.Take(count))
            {
                var call = Expression.Lambda(typeof(Func<,>).MakeGenericType(type, typeof(Task)),
                    Expression.Call(job, run, Expression.Constant(id), Expression.Constant(Hangfire.JobCancellationToken.Null, typeof(Hangfire.IJobCancellationToken))), job);
                schedule.MakeGenericMethod(type).Invoke(jobScheduler, [call, delay * i++]);
            }
        }
        return Task.CompletedTask;
    }
}
