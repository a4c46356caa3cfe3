/*
 * Exposes read-only endpoints for events and agent activity; each action resolves its target
 * through the business service and returns event models. Authorization comes from the class-wide
 * HasBasicPermissions policy plus RequirePermission attributes on most actions. The exception is
 * application events, where the Administer permission is checked in code against the loaded
 * application. The list endpoint returns paginated results from GetEventsAsync and rejects text
 * search. The three actions endpoints send an application, a user or an agent into the same
 * GetAgentActionsAsync call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.ParentIntegration;
namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// Route templates that start with a slash ignore this api/events prefix, so only List is served
/// under it. The authorization policy, however, applies to every action in the class.
/// </summary>
[Route("api/events")]
[Authorize(Policy = "HasBasicPermissions")]
public class EventsController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription,
                                TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData,
                                TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions,
                                TBlobStorageFolders>
    : EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData,
                                TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData,
                                                        TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions> 
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> 
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
                                                                    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
                                                                    TEntityTypes, TRoles, TRootRoles, TPermissions> 
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
                                                        TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> 
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
                                                        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
                                                    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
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
    // Needed only by GetApplicationEvents, which checks permission against the loaded application
    // object.
    private readonly IAuthorizationService authService;
    // Converts the event entities returned for a single application or user into EventModel
    // values. The paginated endpoints receive models directly from the business service and do not
    // use it.
    private readonly TModelConverter modelConverter;
    public EventsController(TBusinessService businessService, IAuthorizationService authService, TModelConverter modelConverter) : base(businessService)
    {
        this.authService = authService;
        this.modelConverter = modelConverter;
    }
    // An empty HttpGet template maps this action to GET api/events itself.
    [HttpGet()]
    [RequirePermission(CommonPermissions.ViewWorkspaceAdministration)]
    public async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> List(PaginatedSearchParams searchParams)
    {
        // Null and empty Q both pass. Any other value, even whitespace only, is rejected before
        // the business service is called.
        if(!string.IsNullOrEmpty(searchParams.Q))
        {
            // The error code is the Unsupported value of CommonErrorCodes, converted to the
            // application's TErrorCodes by TransformEnum.
            throw new ApiException<TErrorCodes>(CommonErrorCodes.Unsupported.TransformEnum<CommonErrorCodes, TErrorCodes>(), "Text search is not supported on this API");
        }
        return await BusinessService.GetEventsAsync(searchParams);
    }
    [HttpGet("/api/applications/{appId}/events")]
    public async Task<IEnumerable<EventModel<TEventTypes, TEntityTypes>>> GetApplicationEvents(Guid appId)
    {
        // Loaded first because the Administer check below needs the application object itself, not
        // just its id.
        var app = await BusinessService.GetApplicationAsync(appId);
        // Checked in code against this particular application, instead of by attribute, and before
        // any of its events are read.
        await authService.RequirePermissionAsync(this.User, app, CommonPermissions.Administer.TransformEnum<CommonPermissions, TPermissions>());
        var ret = await BusinessService.GetApplicationEventsAsync(app);
        // Select is deferred, so each event is converted by modelConverter when the result is
        // enumerated, during response serialization, not inside this method.
        return ret.Select(e => modelConverter.ToModel(e));
    }
    [HttpGet("/api/users/{userId}/events")]
    [RequirePermission(CommonPermissions.Administer)]
    public async Task<IEnumerable<EventModel<TEventTypes, TEntityTypes>>> GetUserEvents(Guid userId)
    {
        // Unlike GetApplicationEvents, this method makes no permission check against the loaded
        // user. Access rests on the RequirePermission attribute and the class policy.
        var user = await BusinessService.GetUserAsync(userId);
        var ret = await BusinessService.GetUserEventsAsync(user);
        return ret.Select(e => modelConverter.ToModel(e));
    }
    [HttpGet("/api/applications/{appId}/actions")]
    [RequirePermission(CommonPermissions.ViewAgentActivity)]
    public async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetApplicationActions(Guid appId, PaginatedSearchParams searchParams)
    {
        // Applications, users and plain agents all go through the same GetAgentActionsAsync call.
        // Only the lookup used to resolve the id differs between the three actions.
        var app = await BusinessService.GetApplicationAsync(appId);
        return await BusinessService.GetAgentActionsAsync(app, searchParams);
    }
    [HttpGet("/api/users/{userId}/actions")]
    [RequirePermission(CommonPermissions.ViewAgentActivity)]
    public async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetUserActions(Guid userId, PaginatedSearchParams searchParams)
    {
        var user = await BusinessService.GetUserAsync(userId);
        // Same paging and filtering path as for applications, applied to the resolved user.
        return await BusinessService.GetAgentActionsAsync(user, searchParams);
    }
    [HttpGet("/api/agents/{agentId}/actions")]
    [RequirePermission(CommonPermissions.ViewAgentActivity)]
    public async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetAgentActions(Guid agentId, PaginatedSearchParams searchParams)
    {
        var agent = await BusinessService.GetAgentAsync(agentId);
        // The most general variant: the id is resolved as any agent rather than as a specific
        // agent type.
        return await BusinessService.GetAgentActionsAsync(agent, searchParams);
    }
}
