/*
 * Pushes a CA's certificate to named blob storage services as one background job per service.
 * EnqueueAll turns a list of service names into separate Enqueue calls. When a job runs, it loads
 * the CA by id and hands it, with the service name and the job's cancellation token, to
 * PropagationService.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Jobs;


public class PropagateCACertificateJob : BaseJob
{

	private readonly EntitiesRepository entitiesRepository;
	private readonly PropagationService propagationService;


	public PropagateCACertificateJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			PropagationService propagationService
		) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.propagationService = propagationService;
	}


    public static void EnqueueAll(IJobScheduler jobScheduler, Guid caId, IEnumerable<string> blobStorageServices)
    {
		// A null list throws before anything is enqueued, while an empty list enqueues nothing.
		ArgumentNullException.ThrowIfNull(blobStorageServices);

		foreach (var blobStorageServiceName in blobStorageServices)
		{
			Enqueue(jobScheduler, caId, blobStorageServiceName);
		}
	}

    public static void Enqueue(IJobScheduler jobScheduler, Guid caId, string blobStorageServiceName) {
		// Only the CA id and service name become job arguments. The CA entity is fetched again
		// when the job runs.
		jobScheduler.Enqueue((PropagateCACertificateJob j) => j.RunAsync(caId, blobStorageServiceName, JobCancellationToken.Null));
	}


	public async Task RunAsync(Guid caId, string blobStorageServiceName, IJobCancellationToken jct)
	{
		// Passes null where keyed jobs pass their id string.
		await base.RunAsync(null, jct, ct => runAsync(caId, blobStorageServiceName, ct));
	}


	private async Task runAsync(Guid caId, string blobStorageServiceName, CancellationToken ct)
	{

		// Reloading at run time means the job propagates the CA's state when the job executes, not
		// when it was queued.
		var ca = await entitiesRepository.GetRequiredCAAsync(caId);

		await propagationService.PropagateCACertificateAsync(ca, blobStorageServiceName, ct);
	}

}
