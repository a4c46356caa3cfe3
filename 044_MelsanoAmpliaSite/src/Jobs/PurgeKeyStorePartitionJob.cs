/*
 * Purges a key store partition in a background job. Enqueue records only the partition id. At run
 * time the partition is loaded from the repository and handed to KeyService for purging. A
 * KeyStorePartitionNotFoundException is logged as a warning so that a partition already absent
 * from the key store lets the job finish normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Jobs;


public class PurgeKeyStorePartitionJob : BaseJob
{

	private readonly EntitiesRepository entitiesRepository;
	private readonly KeyService keyService;


	public PurgeKeyStorePartitionJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			KeyService keyService
		) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.keyService = keyService;
	}


	public static void Enqueue(IJobScheduler jobScheduler, Guid keyStorePartitionId)
    {
        jobScheduler.Enqueue((PurgeKeyStorePartitionJob j) => j.RunAsync(keyStorePartitionId, JobCancellationToken.Null));
	}


	[DisableConcurrentExecutionWithSameArgument(0, 1)]
	public async Task RunAsync(Guid keyStorePartitionId, IJobCancellationToken jct)
	{
		// The partition id string is passed to the base run, as PurgeKeyJob does with its key id.
		await base.RunAsync(keyStorePartitionId.ToString(), jct, ct => runAsync(keyStorePartitionId, ct));
	}


	private async Task runAsync(Guid keyStorePartitionId, CancellationToken ct)
	{
		var keyStorePartition = await entitiesRepository.GetRequiredKeyStorePartitionAsync(keyStorePartitionId, true, false);

		try
		{
			await keyService.PurgeKeyStorePartitionAsync(keyStorePartition);
		}
		catch (KeyStorePartitionNotFoundException ex)
		{
			// Message-template placeholders log the partition name and id as separate structured
			// properties.
			Logger.LogWarning(
				ex,
				"Partition {Name} ({Id}) seems to already have been deleted from the key store",
				keyStorePartition.Name,
				keyStorePartition.Id);
		}
	}
}
