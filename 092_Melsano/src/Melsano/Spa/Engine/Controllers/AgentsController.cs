/*
 * Serves agent lookups and lock-status changes under api/agents. Every action delegates to the
 * business service held by the EngineBusinessController base and exposed as BusinessService. The
 * single-agent read turns the returned agent into an AgentModel with the model converter, while
 * the bulk read wraps whatever the service returns in a response object. The lock update first
 * loads the agent by id and then passes that entity, together with the request body, to the
 * service, so the lookup must come before the update. Reads require the HasBasicPermissions
 * policy; the update requires the Edit permission.
 */
using System;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// No authorization attribute is set at class level here; each action carries its own.
/// </summary>
[Route("api/agents")]
public class AgentsController<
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
    TBlobStorageFolders> : EngineBusinessController<
        TBusinessService,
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
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : Api.Subscriptions.EngineSubscriptionModel, new()
    where TUserData : Api.Users.EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : Api.Users.EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : Api.Authorization.EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, Api.Authorization.ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Only this controller's own dependency is kept here. The business service goes to the base
    // constructor and is read back through BusinessService.
    private readonly TModelConverter modelConverter;

    public AgentsController(
        TBusinessService businessService,
        TModelConverter modelConverter) : base(businessService)
    {
        this.modelConverter = modelConverter;
    }

    [HttpGet("{id}")]
    [Authorize(Policy = "HasBasicPermissions")]
    public async Task<AgentModel> Get(Guid id)
    {
        // The controller adds no not-found check. The entity goes straight to ToModel, and the
        // resulting AgentModel is serialized as the response.
        var agent = await this.BusinessService.GetAgentAsync(id);
        var agentModel = this.modelConverter.ToModel(agent);

        return agentModel;
    }

    // Because this is a PUT with a [FromBody] request, the ids travel in the body, not the URL.
    // The literal bulk-lookup segment and the different verb keep this route apart from the GET
    // {id} route.
    [HttpPut("bulk-lookup")]
    [Authorize(Policy = "HasBasicPermissions")]
    public async Task<AgentBulkLookupResponse> GetBulk(
        [FromBody] AgentBulkLookupRequest request)
    {
        // All ids from the request go to the service in one call, and its result is placed
        // unchanged into Agents.
        var agentModelArrangedByAgentId = await this.BusinessService.BulkGetAgentsAsync(request.Ids);

        return new AgentBulkLookupResponse
        {
            Agents = agentModelArrangedByAgentId
        };
    }

    // Returns a plain Task, so a completed call yields an empty 200 response from MVC.
    [HttpPut("{id}/lock-status")]
    [RequirePermission(CommonPermissions.Edit)]
    public async Task UpdateLockStatus(Guid id, [FromBody] UpdateAgentLockStatusRequest request)
    {
        // The agent is loaded first because UpdateAgentLockStatusAsync takes the entity, not the
        // id. The request body is passed through unchanged.
        var agent = await BusinessService.GetAgentAsync(id);
        await BusinessService.UpdateAgentLockStatusAsync(agent, request);
    }
}
