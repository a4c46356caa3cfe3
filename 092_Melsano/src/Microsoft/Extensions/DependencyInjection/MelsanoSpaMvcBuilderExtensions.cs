/*
 * Registers one MelsanoControllerFeatureProvider with MVC's application part manager, closed over
 * the 29 type arguments the caller supplies, so that provider takes part when MVC builds its
 * features from application parts. The method has no runtime parameters; everything the provider
 * receives comes from the type arguments, which the where clauses force to form one consistent
 * family of engine types. It returns the same builder, so it can be chained with other IMvcBuilder
 * calls.
 */
using Melsano.Spa.Engine.Business;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Because the class sits in the Microsoft.Extensions.DependencyInjection namespace, its extension
/// method is visible wherever that namespace is imported alongside IMvcBuilder.
/// </summary>
public static class MelsanoSpaMvcBuilderExtensions
{
    /// <summary>
    /// The constraints tie the types together: the repository, db context, cache and parent
    /// integration helper are all generic over the same TSubscription, TAgent, TApplication,
    /// TSubscriptionAccess and role types. The cache and helper also take the very
    /// TEntitiesRepository and TAppDbContext given here, and the helper takes the same role
    /// authorization service, mapper and cache. TUser and TApplication must derive from TAgent and
    /// have parameterless constructors, as must several data and model types, and
    /// TSubscriptionAccessDetailedModel must derive from TSubscriptionAccessModel. A type that does
    /// not fit its slot fails to compile at the call site. TBlobStorageFolders has no constraint
    /// and is only forwarded to the provider; TErrorCodes goes to the provider and the helper.
    /// </summary>
    public static IMvcBuilder AddMelsanoGenericControllers<
        TBusinessService,
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TModelConverter,
        TParentIntegrationHelper,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionData,
        TSubscriptionModel,
        TUserData,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions,
        TBlobStorageFolders>(
        this IMvcBuilder builder)
        where TBusinessService : class, IBusinessService<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TEntitiesRepository : EngineEntitiesRepository<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TAppDbContext : EngineDbContext<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<
            TSubscriptionMapper,
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TModelConverter : EngineModelConverter<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TUser : class, TAgent, IUser<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TApplicationKey : EngineApplicationKey<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TSubscriptionData : class
        where TSubscriptionModel : EngineSubscriptionModel, new()
        where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<
            TSubscriptionModel>, new()
    {
        // ConfigureApplicationPartManager hands the callback the part manager and returns the same
        // builder; calling this method twice registers two provider instances.
        return builder.ConfigureApplicationPartManager(p =>
        {
            // The provider is built with no constructor arguments, and its type arguments must
            // match the provider's parameter list position by position, so adding, removing or
            // reordering a type parameter has to be done here and in the provider alike.
            p.FeatureProviders.Add(
                new MelsanoControllerFeatureProvider<
                    TBusinessService,
                    TEntitiesRepository,
                    TAppDbContext,
                    TRoleAuthorizationService,
                    TSubscriptionMapper,
                    TSubscriptionCache,
                    TModelConverter,
                    TParentIntegrationHelper,
                    TSubscription,
                    TAgent,
                    TUser,
                    TApplication,
                    TSubscriptionAccess,
                    TApplicationKey,
                    TSubscriptionData,
                    TSubscriptionModel,
                    TUserData,
                    TUserModel,
                    TAuthorizationData,
                    TRootAuthorizationData,
                    TSubscriptionAccessModel,
                    TSubscriptionAccessDetailedModel,
                    TEventTypes,
                    TEntityTypes,
                    TErrorCodes,
                    TRoles,
                    TRootRoles,
                    TPermissions,
                    TBlobStorageFolders>());
        });
    }
}
