/*
 * Sends a CA's CRL, identified by its repository name, to each named blob storage service as
 * separate background jobs. IssueCrlJob calls EnqueueAll at the end of every run, with either the
 * subscription's service list or the configured default. Each job passes its arguments straight to
 * PropagationService.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Jobs;


public class PropagateCrlJob : BaseJob
{

	private readonly PropagationService propagationService;


	public PropagateCrlJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			PropagationService propagationService
		) : base(loggerFactory, executionLocator)
	{
		this.propagationService = propagationService;
	}


    public static void EnqueueAll(IJobScheduler jobScheduler, string repositoryName, IEnumerable<string> blobStorageServices)
    {
		// A null list throws before any job is enqueued, while an empty list enqueues nothing.
		ArgumentNullException.ThrowIfNull(blobStorageServices);

		foreach (var blobStorageServiceName in blobStorageServices)
		{
			Enqueue(jobScheduler, repositoryName, blobStorageServiceName);
		}
	}

    public static void Enqueue(IJobScheduler jobScheduler, string repositoryName, string blobStorageServiceName) {
		// Both arguments are plain strings, so the job holds no entity state.
		jobScheduler.Enqueue((PropagateCrlJob j) => j.RunAsync(repositoryName, blobStorageServiceName, JobCancellationToken.Null));
	}


	public async Task RunAsync(string repositoryName, string blobStorageServiceName, IJobCancellationToken jct)
	{
		await base.RunAsync(null, jct, ct => runAsync(repositoryName, blobStorageServiceName, ct));
	}


	/// <summary>
	/// Returns the service task without awaiting it; base RunAsync awaits it.
	/// </summary>
	private Task runAsync(string repositoryName, string blobStorageServiceName, CancellationToken ct)
	{
		return propagationService.PropagateCrlAsync(repositoryName, blobStorageServiceName, ct);
	}


}
