/*
 * Registers the engine's generic controllers with MVC by closing each open generic controller
 * class in this assembly over the host application's concrete type arguments. MVC's default
 * controller discovery skips open generic type definitions, so PopulateFeature builds the closed
 * types through reflection and adds them to the ControllerFeature. The type arguments are fixed
 * when this provider type is closed, so one provider yields one closed version of each matching
 * controller.
 */
using System.Reflection;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Controllers;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// Declares no members, so whatever role it plays rests only on its type identity.
/// </summary>
internal class MelsanoSpaMarkerService;

/// <summary>
/// The twenty-nine type parameters are handed, in this exact order, to every controller definition
/// found by PopulateFeature. TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles,
/// TPermissions and TBlobStorageFolders carry no constraints here.
/// </summary>
internal class MelsanoControllerFeatureProvider<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription,
    TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles,
    TRootRoles, TPermissions, TBlobStorageFolders>
    : IApplicationFeatureProvider<ControllerFeature>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes,
        TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
                            TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent,
        TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, TAgent, new()
    where TApplication : class, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, TAgent, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new() {

    // Adds to whatever controllers the feature already holds rather than replacing them.
    // Assembly.GetExecutingAssembly returns the assembly that contains this code, so the search
    // covers the engine assembly, not the host application's.
    public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature) {
        // Scan the current assembly for the generic controller classes of the engine's controllers namespace
        var currentAssembly = Assembly.GetExecutingAssembly();
        // Keeps only non-abstract generic class definitions whose namespace equals the given
        // string exactly, so classes in sub-namespaces are left out. The name test is
        // case-sensitive and runs on the runtime name, which carries the arity suffix, as in
        // "UsersController`29", so Contains rather than EndsWith is what lets such names through.
        var controllerTypes = currentAssembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && t.IsGenericType && t.Name.Contains("Controller") && t.Namespace == "Melsano.Spa.Engine.Controllers")
            .ToList();

        // MakeGenericType throws ArgumentException if a matched class does not take exactly these
        // 29 type arguments, or if one of them breaks that class's constraints. Every generic
        // class passing the filter must therefore declare this same parameter list in the same
        // order, or startup fails here.
        foreach (var type in controllerTypes) {
            // Create the specific generic instance for this controller type
            var genericControllerType = type.MakeGenericType(typeof(TBusinessService), typeof(TEntitiesRepository), typeof(TAppDbContext), typeof(TRoleAuthorizationService),
                typeof(TSubscriptionMapper), typeof(TSubscriptionCache), typeof(TModelConverter), typeof(TParentIntegrationHelper), typeof(TSubscription), typeof(TAgent), typeof(TUser),
                typeof(TApplication), typeof(TSubscriptionAccess), typeof(TApplicationKey), typeof(TSubscriptionData), typeof(TSubscriptionModel), typeof(TUserData), typeof(TUserModel),
                typeof(TAuthorizationData), typeof(TRootAuthorizationData), typeof(TSubscriptionAccessModel), typeof(TSubscriptionAccessDetailedModel), typeof(TEventTypes), typeof(TEntityTypes),
                typeof(TErrorCodes), typeof(TRoles), typeof(TRootRoles), typeof(TPermissions), typeof(TBlobStorageFolders));

            // ControllerFeature.Controllers holds TypeInfo, so the closed Type is converted before
            // it is added. From then on MVC builds actions and routes for it as for any other
            // controller.
            var typeInfo = genericControllerType.GetTypeInfo();
            feature.Controllers.Add(typeInfo);
        }
    }

}
