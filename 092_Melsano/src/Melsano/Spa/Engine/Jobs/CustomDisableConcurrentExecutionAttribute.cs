using Hangfire.Common;
using Hangfire.Server;

namespace Melsano.Spa.Engine.Jobs;
/// <summary>
/// Applies distributed timeout lock using <see cref="IDisposable"/> to prevent multiple job runs simultaneously.
/// </summary>
public class CustomDisableConcurrentExecutionAttribute : JobFilterAttribute, IServerFilter
{
    private readonly int _timeoutInSeconds;

    /// <summary>
    /// Indicates whether the job should be blocked concurrently using their types and arguments or only their type.
    /// </summary>
    /// <example>
    /// For example, if we distinguish by arguments, `SDK.GetProcedure(1234)` and `SDK.GetProcedure(4321)`.
    /// </example>
    public bool DistinguishByArguments { get; set; }


    /// <summary>
    /// Blocks current job execution during the whole job method invocation. If other method is trying to acquire the
    /// lock then it will wait until it is released.
    /// </summary>
    /// <param name="timeoutInSeconds">Timeout to wait until the lock is released.</param>
    public CustomDisableConcurrentExecutionAttribute(int timeoutInSeconds)
    {
        // Zero passes and means no wait for a held lock; only negative values are rejected.
        if (timeoutInSeconds < 0)
        {
            throw new ArgumentException("Timeout argument value should be greater that zero.");
        }

        _timeoutInSeconds = timeoutInSeconds;
    }


    public void OnPerforming(PerformingContext filterContext)
    {
        var resource = getResource(filterContext.BackgroundJob.Job);

        var timeout = TimeSpan.FromSeconds(_timeoutInSeconds);
        // Hangfire throws if the lock is still held when the timeout ends, so the job body is not
        // performed.
        var distributedLock = filterContext.Connection.AcquireDistributedLock(resource, timeout);

        // OnPerformed reads this entry to dispose the same lock handle after the job body.
        filterContext.Items["DistributedLock"] = distributedLock;
    }


    public void OnPerformed(PerformedContext filterContext)
    {
        if (!filterContext.Items.ContainsKey("DistributedLock"))
        {
            throw new InvalidOperationException("Can not release a distributed lock: it was not acquired.");
        }

        var distributedLock = (IDisposable)filterContext.Items["DistributedLock"];
        // Disposing releases the lock so the next run for this resource can start.
        distributedLock.Dispose();
    }

    private string getResource(Job job)
    {
        // An example of a resource: "Hangfire.Examples.LongRunningJob.Perform".
        // Or with job arguments: "Hangfire.Examples.LongRunningJob.Perform:Int32,String,DateTime".

        var resource = $"{job.Type.ToGenericTypeString()}.{job.Method.Name}";
        if (DistinguishByArguments)
        {
            // Argument values are joined by ToString, so only calls with equal values share a
            // lock; a null argument becomes the text null.
            resource = $"{resource}:{string.Join(",", job.Args.Select(a => a != null ? a.ToString() : "null"))}";
        }
        return resource;
    }
}
