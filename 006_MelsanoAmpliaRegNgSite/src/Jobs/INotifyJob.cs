/*
 * Hangfire job given one notification id; it carries no concurrency lock.
 */
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public interface INotifyJob
{
    public Task RunAsync(
        Guid notificationId,
        IJobCancellationToken jct);
}
