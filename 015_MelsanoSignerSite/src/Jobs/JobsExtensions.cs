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
}
