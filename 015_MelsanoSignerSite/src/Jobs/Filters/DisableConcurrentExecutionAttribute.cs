using Hangfire.Common;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs.Filters;

/// <summary>
/// The resource-keyed form of Hangfire's DisableConcurrentExecution (Hangfire.Core 1.8.25 has only
/// the timeout form): lets one run of a job at a time hold the lock named by the resource; the resource is a format
/// string filled with the job's arguments ({0} is the first), so runs for other arguments go on
/// side by side. A run that cannot take the lock within the timeout fails (and retries as its
/// retry filter says).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public class DisableConcurrentExecutionAttribute : JobFilterAttribute, IServerFilter
{
    private const string LockItemKey = "DisableConcurrentExecution:Lock";
    private readonly string resource;
    private readonly int timeoutInSeconds;

    public DisableConcurrentExecutionAttribute(string resource, int timeoutInSeconds)
    {
        if (timeoutInSeconds < 0)
            throw new ArgumentException("Timeout argument value should be greater that zero.", nameof(timeoutInSeconds));
        this.resource = resource ?? throw new ArgumentNullException(nameof(resource));
        this.timeoutInSeconds = timeoutInSeconds;
    }

    public void OnPerforming(PerformingContext context)
    {
        var key = string.Format(resource, context.BackgroundJob.Job.Args.ToArray());
        var distributedLock = context.Connection.AcquireDistributedLock(key, TimeSpan.FromSeconds(timeoutInSeconds));
        context.Items[LockItemKey] = distributedLock;
    }

    public void OnPerformed(PerformedContext context)
    {
        if (context.Items.TryGetValue(LockItemKey, out var distributedLock))
        {
            ((IDisposable)distributedLock).Dispose();
        }
    }
}
