/*
 * Adds the parent-integration helper to the dependency injection container as a single shared
 * instance. The extension takes the same family of entity, model and service types as the engine
 * registration, plus the helper type, so the helper is closed over exactly the types the host
 * already uses. It registers nothing else, so anything the helper needs from the container has to
 * be registered by other calls, such as the engine registration.
 */
#nullable enable

using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;

using Microsoft.Extensions.DependencyInjection;


namespace Microsoft.Extensions.DependencyInjection;


/// <summary>
/// Holds one extension method, kept apart from the engine registration so a host can opt into
/// parent integration separately.
/// </summary>
public static class ParentIntegrationServiceCollectionExtensions
{
#region snippet_RegistrationMethod
    /// <summary>
    /// The constraints make the helper's own type arguments match the repository, database context,
    /// role authorization service, mapper, subscription cache and entity types given here, so a
    /// helper built for a different type set is rejected at compile time. Because it is a
    /// singleton, the container builds it once on first resolution and every consumer shares that
    /// instance for the application's lifetime.
    /// </summary>
    public static IServiceCollection AddParentIntegration<
        TEntitiesRepository, TAppDbContext,
        TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        TParentIntegrationHelper,
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>(this
        IServiceCollection services)

        where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TRoleAuthorizationService : EngineRoleAuthorizationService<
        TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
        TEntityTypes, TRoles, TRootRoles, TPermissions>

        where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEntityTypes, TRoles, TRootRoles>

        where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext,
        TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>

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
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        // singletons
        services.AddSingleton<TParentIntegrationHelper>();

        // The same collection is returned so the host can chain further registrations.
        return services;
    }
#endregion
}
