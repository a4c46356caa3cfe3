/*
 * A Hangfire server filter that keeps jobs from running concurrently by holding a distributed lock
 * for the whole execution. OnPerforming takes the lock on a resource name derived from the job and
 * stores it in the context items. OnPerformed disposes it there to release it.
 */
using Hangfire.Common;
using Hangfire.Server;
using System;
using System.Linq;

namespace Melsano.TelreTo.Site.Classes.Jobs
{
    public class CustomDisableConcurrentExecutionAttribute : JobFilterAttribute, IServerFilter
    {
        /// <summary>
        /// The number of seconds to wait for the lock. Zero is accepted and negative values are
        /// rejected.
        /// </summary>
        private readonly int timeoutInSeconds;

        public bool DistinguishByArguments { get; set; }

        public CustomDisableConcurrentExecutionAttribute(int timeoutInSeconds)
        {
            if (timeoutInSeconds < 0) throw new ArgumentException("Timeout argument value should be greater that zero.");

            this.timeoutInSeconds = timeoutInSeconds;
        }

        public void OnPerforming(PerformingContext filterContext)
        {
            var resource = getResource(filterContext.BackgroundJob.Job);

            var timeout = TimeSpan.FromSeconds(timeoutInSeconds);

            // If Hangfire cannot get the lock within the timeout, this call throws and the job
            // body does not run.
            var distributedLock = filterContext.Connection.AcquireDistributedLock(resource, timeout);

            filterContext.Items["DistributedLock"] = distributedLock;
        }

        public void OnPerformed(PerformedContext filterContext)
        {
            if (!filterContext.Items.ContainsKey("DistributedLock"))
            {
                throw new InvalidOperationException("Can not release a distributed lock: it was not acquired.");
            }

            var distributedLock = (IDisposable)filterContext.Items["DistributedLock"];
            distributedLock.Dispose();
        }

        /// <summary>
        /// The resource is "Type.Method", with ":arg1,arg2" appended when DistinguishByArguments is
        /// set and null arguments written as "null". Jobs with different arguments therefore lock
        /// separately.
        /// </summary>
        private string getResource(Job job)
        {
            var resource = job.Type.ToGenericTypeString() + "." + job.Method.Name;

            if (DistinguishByArguments)
            {
                resource += ":" + string.Join(",", job.Args.Select(a => a != null ? a.ToString() : "null"));
            }

            return resource;
        }
    }
}
