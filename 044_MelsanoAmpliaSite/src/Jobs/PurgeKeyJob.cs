/*
 * Removes a key from its key store in a background job. Enqueue stores only the key id. At run
 * time the key is loaded from the repository and passed to KeyService to purge. A
 * KeyStoreKeyNotFoundException is logged as a warning instead of failing the job, so purging a key
 * already gone from the store still completes.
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


public class PurgeKeyJob : BaseJob
{

	private readonly EntitiesRepository entitiesRepository;
	private readonly KeyService keyService;


	public PurgeKeyJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			KeyService keyService
		) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.keyService = keyService;
	}


	public static void Enqueue(IJobScheduler jobScheduler, Guid keyId)
    {
        jobScheduler.Enqueue((PurgeKeyJob j) => j.RunAsync(keyId, JobCancellationToken.Null));
	}


	[DisableConcurrentExecutionWithSameArgument(0, 1)]
	public async Task RunAsync(Guid keyId, IJobCancellationToken jct)
	{
		// The key id string is passed to the base run, which other jobs leave null.
		await base.RunAsync(keyId.ToString(), jct, ct => runAsync(keyId, ct));
	}


	private async Task runAsync(Guid keyId, CancellationToken ct)
	{
		var key = await entitiesRepository.GetRequiredKeyAsync(keyId, true);

		try
		{
			await keyService.PurgeKeyAsync(key);
		}
		catch (KeyStoreKeyNotFoundException ex)
		{
			Logger.LogWarning(ex, $"Key {key.Name} ({key.Id}) seem to already have been deleted from the key store");
		}
	}

}
