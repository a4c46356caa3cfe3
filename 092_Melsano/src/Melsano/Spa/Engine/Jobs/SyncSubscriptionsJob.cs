/*
 * A background job that runs through BaseJob with throwOnError: false. It does nothing when parent
 * integration is off. Otherwise it matches local subscriptions to the parent's by
 * ParentSubscriptionId. All changes are tracked by the repository and saved in one
 * SaveChangesAsync call, and only then is the subscription cache refreshed.
 */
using Hangfire;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Spa.Engine.Jobs;

/// <summary>
/// Brings the local copies of the parent site's subscriptions up to date: a parent subscription with no local row
/// gets one, existing rows are restored and refreshed, and rows whose parent subscription is gone are soft-deleted.
/// The subscription cache is reloaded afterwards.
/// </summary>
public class SyncSubscriptionsJob<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper,
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions> : BaseJob, ISyncSubscriptionsJob
        where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionModel : EngineSubscriptionModel, new()
        where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new(){
    private readonly TEntitiesRepository entitiesRepository;
    private readonly TParentIntegrationHelper parentIntegrationHelper;
    private readonly TSubscriptionCache subscriptionCache;

    public SyncSubscriptionsJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, TEntitiesRepository entitiesRepository,
        TParentIntegrationHelper parentIntegrationHelper, TSubscriptionCache subscriptionCache)
        : base(loggerFactory, executionLocator)
    {
        this.entitiesRepository = entitiesRepository;
        this.parentIntegrationHelper = parentIntegrationHelper;
        this.subscriptionCache = subscriptionCache;
    }

    public Task RunAsync(IJobCancellationToken jct)
    {
        // runAsync receives its CancellationToken from BaseJob; the first argument passed is null.
        return RunAsync(null, jct, runAsync, throwOnError: false);
    }

    private async Task runAsync(CancellationToken ct)
    {
        if (!parentIntegrationHelper.IsIntegrationEnabled())
        {
            return;
        }
        // Keyed by the parent's subscription id, so ToDictionary throws if the parent returns the
        // same id twice. An empty parent list, which is what a 404 produces, marks every linked
        // local row as deleted.
        var parentSubs = (await parentIntegrationHelper.GetSubscriptionsAsync()).ToDictionary(s => s.Id);
        // IgnoreQueryFilters also loads rows that a global query filter would hide, such as
        // soft-deleted ones, so they can be restored. Rows without a ParentSubscriptionId are not
        // touched.
        var localSubs = await entitiesRepository.Subscriptions.IgnoreQueryFilters().Where(s => s.ParentSubscriptionId != null).ToListAsync(ct);
        foreach (var local in localSubs)
        {
            // Remove both finds the match and takes it out, so after this loop parentSubs holds
            // only parent subscriptions that have no local row. If two local rows share one parent
            // id, the first is refreshed and the second is marked deleted, because the key is
            // already gone.
            if (parentSubs.Remove(local.ParentSubscriptionId!.Value, out var parent))
            {
                local.IsDeleted = false;
                await parentIntegrationHelper.FillSubscriptionFromParentAsync(local, parent);
            }
            else
            {
                // A soft delete only: the row stays in place and is restored if the parent
                // subscription appears again.
                local.IsDeleted = true;
            }
        }
        foreach (var parent in parentSubs.Values)
        {
            // Each new row gets a fresh local Id and is linked to its parent through
            // ParentSubscriptionId.
            await entitiesRepository.AddEntityAsync(await parentIntegrationHelper.CreateInstanceFromParentSubscriptionAsync(parent));
        }
        // A single save covers the restores, refreshes, deletions and inserts together.
        await entitiesRepository.SaveChangesAsync();
        // The refresh runs after the save, so the cache reloads the stored state.
        await subscriptionCache.RefreshAsync();
    }
}
