/*
 * Gives callers one object for querying and changing engine entities on a single EngineDbContext.
 * Queryable properties expose the context's sets, lookup methods filter them by id, subject or
 * grant app id, and each Required variant throws when its lookup returns null. When the parent
 * configuration is disabled, agent and user queries also load AppSubscriptions. Adds, deletes and
 * edits to tracked results only stage work on the shared context; nothing is written until
 * SaveChangesAsync runs, optionally inside a transaction from BeginTransactionAsync.
 */
using System.Linq.Expressions;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Entities;

public class EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> 
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,TEventTypes, TEntityTypes, TRoles, TRootRoles>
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
    /// The single context behind every query and change here, exposed to subclasses, so entities
    /// returned by different methods share one change tracker and one SaveChangesAsync.
    /// </summary>
    protected readonly TAppDbContext DbContext;
    private readonly ParentConfig parentConfig;

    public EngineEntitiesRepository(TAppDbContext dbContext, IOptions<ParentConfig> parentConfig)
    {
        DbContext = dbContext;
        this.parentConfig = parentConfig.Value;
    }

    public virtual TAppDbContext Context => DbContext;

    public virtual IQueryable<TSubscription> Subscriptions => DbContext.Subscriptions;
    /// <summary>
    /// With parentConfig.Enabled true the AppSubscriptions navigation is not loaded, and with it
    /// false it is included; GetAgentAsync and GetRequiredAgentAsync inherit this choice because
    /// they query through this property.
    /// </summary>
    public virtual IQueryable<TAgent> Agents => parentConfig.Enabled ? DbContext.Agents : DbContext.Agents.Include(a => a.AppSubscriptions);
    public virtual IQueryable<TApplication> Applications => DbContext.Applications;
    /// <summary>The applications not deleted.</summary>
    public virtual IQueryable<TApplication> ActiveApplications => DbContext.Applications.Where(a => !a.IsDeleted);
    /// <summary>The keys of the application that are not deleted.</summary>
    public virtual IQueryable<TApplicationKey> GetActiveKeysForAppAsync(TApplication application) =>
        DbContext.ApplicationKeys.Where(k => k.ApplicationId == application.Id && !k.IsDeleted);
    /// <summary>
    /// Unlike GetActiveKeysForAppAsync, this set includes keys marked IsDeleted.
    /// </summary>
    public virtual IQueryable<TApplicationKey> ApplicationKeys => DbContext.ApplicationKeys;
    /// <summary>
    /// Same switch as Agents: AppSubscriptions is included only when the parent configuration is
    /// disabled, and every user lookup below goes through this property.
    /// </summary>
    public virtual IQueryable<TUser> Users => parentConfig.Enabled ? DbContext.Users : DbContext.Users.Include(a => a.AppSubscriptions);
    public virtual IQueryable<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> Invites => DbContext.Invites;
    public virtual IQueryable<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>> Events => DbContext.Events;
    public virtual IQueryable<TSubscriptionAccess> SubscriptionAccesses => DbContext.SubscriptionAccess;
    public virtual IQueryable<VerifiedChallenge> VerifiedChallenges => DbContext.VerifiedChallenges;

    /// <summary>
    /// Writes all pending adds, deletions and edits to tracked entities from this context in one
    /// call.
    /// </summary>
    public virtual async Task SaveChangesAsync()
    {
        await DbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The caller owns the returned transaction and must commit or dispose it; SaveChangesAsync
    /// calls made meanwhile run inside it.
    /// </summary>
    public virtual async Task<IDbContextTransaction> BeginTransactionAsync()
    {
        return await DbContext.Database.BeginTransactionAsync();
    }

    /// <summary>
    /// The cast to object selects the non-generic Add, so the entity type is taken from the runtime
    /// type of the value rather than from T; nothing is inserted until SaveChangesAsync.
    /// </summary>
    public virtual EntityEntry AddEntity<T>(T entity)
    {
        return DbContext.Add((object)entity!);
    }

    public virtual async Task<EntityEntry> AddEntityAsync<T>(T entity)
    {
        return await DbContext.AddAsync(entity!);
    }

    /// <summary>
    /// Entry attaches the entity if it was not tracked, and setting the state to Deleted makes the
    /// next SaveChangesAsync remove its row.
    /// </summary>
    public virtual void DeleteEntity<T>(T entity)
    {
        DbContext.Entry(entity!).State = EntityState.Deleted;
    }

    public virtual Task<TUser?> GetUserBySubjectAsync(string sub)
    {
        return GetUserBySubjectAsync(sub, false);
    }

    /// <summary>
    /// The detached flag is passed to AsNoTrackingIf; the first user whose Subject matches is
    /// returned, or null if none does.
    /// </summary>
    public virtual async Task<TUser?> GetUserBySubjectAsync(string sub, bool detached)
    {
        return await Users.AsNoTrackingIf(detached).FirstOrDefaultAsync(u => u.Subject == sub);
    }

    /// <summary>
    /// Uses the tracked overload and turns a null result into an exception whose message carries
    /// the subject.
    /// </summary>
    public virtual async Task<TUser> GetRequiredUserBySubjectAsync(string sub)
    {
        var user = await GetUserBySubjectAsync(sub);

        if (user == null)
        {
            throw new Exception("No user was found with subject " + sub);
        }

        return user;
    }

    /// <summary>
    /// Always tracked and, unlike the application lookups, applies no deletion filter.
    /// </summary>
    public virtual async Task<TUser?> GetUserAsync(Guid id)
    {
        return await Users.FirstOrDefaultAsync(a => a.Id == id);
    }

    public virtual async Task<TUser> GetRequiredUserAsync(Guid id)
    {
        var user = await GetUserAsync(id);

        if (user == null)
        {
            throw new Exception($"No user was found with id {id}");
        }

        return user;
    }

    /// <summary>
    /// Skips applications marked IsDeleted, so a soft-deleted id yields null, and always includes
    /// AppSubscriptions regardless of parentConfig.
    /// </summary>
    public virtual async Task<TApplication?> GetApplicationAsync(Guid id)
    {
        return await Applications.Include(u => u.AppSubscriptions)
            .FirstOrDefaultAsync(a => a.Id == id && !a.IsDeleted);
    }

    public virtual async Task<TApplication?> GetApplicationByGrantAppIdAsync(string grantIdApplicationId)
    {
        return await GetApplicationByGrantAppIdAsync(grantIdApplicationId, false);
    }

    /// <summary>
    /// Same deletion filter and include as GetApplicationAsync, matched on GrantAppId; detached is
    /// passed to AsNoTrackingIf.
    /// </summary>
    public virtual async Task<TApplication?> GetApplicationByGrantAppIdAsync(string grantIdApplicationId, bool detached)
    {
        return await Applications.Include(u => u.AppSubscriptions).AsNoTrackingIf(detached)
            .FirstOrDefaultAsync(a => a.GrantAppId == grantIdApplicationId && !a.IsDeleted);
    }

    public virtual async Task<TApplication> GetRequiredApplicationAsync(Guid id)
    {
        var application = await GetApplicationAsync(id);

        if (application == null)
        {
            throw new Exception($"No application was found with id {id}");
        }

        return application;
    }

    /// <summary>
    /// Loads the owning Application with the key and does not filter on IsDeleted, so deleted keys
    /// are still returned.
    /// </summary>
    public virtual async Task<TApplicationKey?> GetApplicationKeyAsync(Guid id)
    {
        return await ApplicationKeys.Include(k => k.Application)
            .FirstOrDefaultAsync(k => k.Id == id);
    }

    public virtual async Task<TApplicationKey> GetRequiredApplicationKeyAsync(Guid id)
    {
        var applicationKey = await GetApplicationKeyAsync(id);

        if (applicationKey == null)
        {
            throw new Exception($"No application key was found with id {id}");
        }

        return applicationKey;
    }

    public virtual Task<TAgent?> GetAgentAsync(Guid id)
    {
        return GetAgentAsync(id, false);
    }

    /// <summary>
    /// Queries through Agents, so whether AppSubscriptions is loaded depends on the parent
    /// configuration.
    /// </summary>
    public virtual async Task<TAgent?> GetAgentAsync(Guid id, bool detached)
    {
        return await Agents.AsNoTrackingIf(detached).FirstOrDefaultAsync(a => a.Id == id);
    }

    public virtual async Task<TAgent> GetRequiredAgentAsync(Guid id)
    {
        var agent = await GetAgentAsync(id);

        if (agent == null)
        {
            throw new Exception($"No agent was found with id {id}");
        }

        return agent;
    }

    /// <summary>
    /// Plain lookup with no related data included.
    /// </summary>
    public virtual async Task<TSubscription?> GetSubscriptionAsync(Guid id)
    {
        return await Subscriptions.FirstOrDefaultAsync(s => s.Id == id);
    }

    public virtual async Task<TSubscription> GetRequiredSubscriptionAsync(Guid id)
    {
        var subscription = await GetSubscriptionAsync(id);

        if (subscription == null)
        {
            throw new Exception($"No subscription was found with id {id}");
        }

        return subscription;
    }

    public virtual async Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>?> GetInviteAsync(Guid id)
    {
        return await Invites.FirstOrDefaultAsync(i => i.Id == id);
    }

    public virtual async Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> GetRequiredInviteAsync(Guid id)
    {
        var invite = await GetInviteAsync(id);
        // The null-coalescing throw gives the same contract as the other Required methods: a
        // missing invite raises an exception instead of returning null.
        return invite ?? throw new Exception($"Invite not found: {id}");
    }
}
