/*
 * Background job that purges one key from its key store: Enqueue schedules RunAsync with the key
 * id, which passes runAsync to the base runner, and runAsync loads the key and asks the key
 * service to purge it.
 */
using Hangfire;

using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.Logging;

using System.Linq.Expressions;

namespace Melsano.Amplia.Site.Jobs;

public class DeleteKeyFromStoreJob : BaseJob
{
    private readonly EntitiesRepository entitiesRepository;
    private readonly KeyService keyService;

    public DeleteKeyFromStoreJob(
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
        // Hangfire replaces JobCancellationToken.Null with the real token when the job executes.
        jobScheduler.Enqueue<DeleteKeyFromStoreJob>(j => j.RunAsync(keyId, JobCancellationToken.Null));
    }

    [DisableConcurrentExecutionWithSameArgument(0)]
    public async Task RunAsync(Guid keyId, IJobCancellationToken jct)
    {
        await base.RunAsync(null, jct, ct => runAsync(keyId, ct), true);
    }

    private async Task runAsync(Guid keyId, CancellationToken ct)
    {
        // includeDeleted: true lets keys already marked deleted in the repository still be found
        // and purged.
        var key = await entitiesRepository.GetRequiredKeyAsync(keyId, includeDeleted: true);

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
