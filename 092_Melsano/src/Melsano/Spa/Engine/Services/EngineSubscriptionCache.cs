using System.Collections.Concurrent;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Process-wide cache of the subscriptions, loaded at start and kept up to date on misses and on <see cref="RefreshAsync"/>.
/// </summary>
public class EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
    TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
{
    /// <summary>
    /// The cached state: subscriptions by id.
    /// </summary>
    public class CacheState
    {
        public ConcurrentDictionary<Guid, TSubscription> SubscriptionDictionary { get; } = new();
    }

    protected readonly IServiceProvider ServiceProvider;
    protected CacheState Cache { get; private set; } = new();
    private readonly ILogger logger;

    public EngineSubscriptionCache(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
        logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
    }

    /// <summary>
    /// Loads every subscription from the database.
    /// </summary>
    public virtual Task InitializeAsync() => RefreshAsync();

    /// <summary>
    /// Replaces the cache with the subscriptions now in the database.
    /// </summary>
    public virtual async Task RefreshAsync()
    {
        logger.LogDebug("Updating subscription cache");
        using var scope = ServiceProvider.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<TEntitiesRepository>();
        var subscriptions = await repository.Subscriptions.AsNoTracking().ToListAsync();
        var state = new CacheState();
        foreach (var sub in subscriptions)
        {
            state.SubscriptionDictionary[sub.Id] = sub;
        }
        Cache = state;
        logger.LogDebug("Subscription cache updated: {Count} subscriptions", subscriptions.Count);
    }

    public virtual IReadOnlyList<TSubscription> List() => Cache.SubscriptionDictionary.Values.ToList();

    public virtual bool TryGet(Guid id, out TSubscription subscription)
    {
        if (Cache.SubscriptionDictionary.TryGetValue(id, out var found))
        {
            subscription = found;
            return true;
        }
        subscription = null!;
        return false;
    }

    /// <summary>
    /// The cached subscription; throws when it is not in the cache.
    /// </summary>
    public virtual TSubscription Get(Guid id)
        => TryGet(id, out var sub) ? sub : throw new KeyNotFoundException($"Subscription not found in cache: {id}");

    /// <summary>
    /// The subscription from the cache, or else from the database (then cached); null when it does not exist.
    /// </summary>
    public virtual async Task<TSubscription?> GetAsync(Guid id)
    {
        if (TryGet(id, out var cached))
        {
            return cached;
        }
        logger.LogDebug("Subscription cache miss: {SubscriptionId}", id);
        using var scope = ServiceProvider.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<TEntitiesRepository>();
        var sub = await repository.Subscriptions.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id);
        if (sub != null)
        {
            Cache.SubscriptionDictionary[id] = sub;
        }
        return sub;
    }

    /// <summary>
    /// Puts a changed subscription in the cache, or removes it when null is given for the id.
    /// </summary>
    public virtual void Update(Guid id, TSubscription? subscription)
    {
        if (subscription == null)
        {
            Cache.SubscriptionDictionary.TryRemove(id, out _);
        }
        else
        {
            Cache.SubscriptionDictionary[id] = subscription;
        }
    }
}
