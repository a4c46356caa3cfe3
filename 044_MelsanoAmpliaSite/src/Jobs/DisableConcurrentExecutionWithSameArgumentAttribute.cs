/*
 * Hangfire server filter that lets only one execution run at a time for a given job method and
 * value of the chosen argument. OnPerforming takes a distributed lock named from the job type,
 * method and argument, and stores it in the context items. OnPerformed takes the lock back out of
 * the items and disposes it.
 */
using Hangfire.Common;
using Hangfire.Server;

namespace Melsano.Amplia.Site.Jobs;

public class DisableConcurrentExecutionWithSameArgumentAttribute : JobFilterAttribute, IServerFilter
{
	private readonly int argumentIndex;
	private readonly int timeoutInSeconds;

	public DisableConcurrentExecutionWithSameArgumentAttribute(int argumentIndex, int timeoutInSeconds = 1)
	{
		if(argumentIndex < 0)
			throw new ArgumentException("argumentIndex argument value should be greater that zero.");

		if(timeoutInSeconds < 0)
			throw new ArgumentException("timeoutInSeconds argument value should be greater that zero.");

		this.argumentIndex = argumentIndex;
		this.timeoutInSeconds = timeoutInSeconds;
	}

	public void OnPerforming(PerformingContext filterContext)
	{
		var resource = getResource(filterContext.BackgroundJob.Job);

		var timeout = TimeSpan.FromSeconds(timeoutInSeconds);
		// If the lock is not obtained within the timeout, Hangfire throws and the job body does
		// not run.
		var distributedLock = filterContext.Connection.AcquireDistributedLock(resource, timeout);
		filterContext.Items["DistributedLock"] = distributedLock;
	}

	public void OnPerformed(PerformedContext filterContext)
	{
		// This guards the case where OnPerforming did not store a lock for this execution.
		if(!filterContext.Items.ContainsKey("DistributedLock"))
			throw new InvalidOperationException("Can not release a distributed lock: it was not acquired.");

		var distributedLock = (IDisposable)filterContext.Items["DistributedLock"];
		distributedLock.Dispose();
	}

	private string getResource(Job job)
	{
		// An index equal to the argument count is out of range; index 2 on a job with two
		// arguments throws.
		if(job.Args.Count <= argumentIndex)
			throw new InvalidOperationException($"This job was decorated with [DisableConcurrentExceptionBasedOnArgument({argumentIndex})], but was executed with only {job.Args.Count} arguments");

		// For example, a CleanupIssueSessionJob run gives
		// "Melsano.Amplia.Site.Jobs.CleanupIssueSessionJob.RunAsync:" followed by the key id.
		return $"{job.Type.FullName}.{job.Method.Name}:{job.Args[argumentIndex]}";
	}
}
