/*
 * Lets a caller change the access an agent holds. One action updates the agent's
 * subscription-level authorization and the other its root-level authorization. Both resolve the
 * agent by the route id through the inherited BusinessService, then hand the request body
 * unchanged to the matching update method. Permissions come only from the RequirePermission
 * attributes, since neither body calls an authorization service. The class-level
 * RequireParentIntegrationDisabled attribute applies to both actions.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// The class has no Route attribute, so each action's template, starting with "/", defines its
/// whole path. Both TUser and TApplication are constrained to derive from TAgent, so the agent
/// resolved by id may be either a user or an application. ASP.NET Core's default discovery skips
/// open generic controllers, so these routes exist only for a closed version of this class.
/// </summary>
[RequireParentIntegrationDisabled]
public class AuthorizationController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter,
    TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
    TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes,
        TRoles, TRootRoles, TPermissions>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Only the business service is injected. No model converter is needed because neither action
    // returns a body.
    public AuthorizationController(TBusinessService businessService) : base(businessService) { }

    // Subscription-level update at /api/authorized-agents/{id}. The body is bound as
    // TAuthorizationData, the host's own authorization data type, and is passed on without being
    // checked here.
    [RequirePermission(CommonPermissions.ManageMembers)]
    [HttpPut("/api/authorized-agents/{id}")]
    public async Task UpdateSubscriptionAccess([FromBody] TAuthorizationData request, [FromRoute] Guid id)
    {
        // The agent is looked up before the update because UpdateSubscriptionAccessAsync takes the
        // entity rather than its id.
        var agent = await BusinessService.GetAgentAsync(id);
        await BusinessService.UpdateSubscriptionAccessAsync(agent, request);
    }

    // Shares its name with the action above. C# tells the two apart by the body type,
    // TRootAuthorizationData, and ASP.NET Core tells them apart by their separate routes. This
    // action's attribute passes true as a second argument, which the other attribute does not.
    [RequirePermission(CommonPermissions.ManageMembers, true)]
    [HttpPut("/api/authorized-root-agents/{id}")]
    public async Task UpdateSubscriptionAccess([FromBody] TRootAuthorizationData request, [FromRoute] Guid id)
    {
        var agent = await BusinessService.GetAgentAsync(id);
        // Root-level access goes through UpdateRootAccessAsync, a separate method from the
        // subscription-level update above.
        await BusinessService.UpdateRootAccessAsync(agent, request);
    }
}
