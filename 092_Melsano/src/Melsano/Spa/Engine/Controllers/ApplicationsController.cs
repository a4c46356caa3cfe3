/*
 * Serves the application management endpoints under api/applications: paged search, creation,
 * reading and deleting a single application, and a name availability check. Permissions are
 * enforced in two ways. List and Post rely on the RequirePermission attribute alone. Get and
 * Delete first load the application and then ask the authorization service about the current User
 * on that entity. Post and Get build their responses the same way, passing the application, the
 * inherited RequestSubscription and the agent subscriptions loaded for the application to the
 * model converter.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// ASP.NET Core's default controller discovery skips open generic types, so these routes exist only
/// for a closed version of this class. SwaggerTag only sets the group description these actions get
/// in the generated OpenAPI document.
/// </summary>
[Route("api/applications")]
[Authorize(Policy = "HasBasicPermissions")]
[SwaggerTag("Manage applications")]
public class ApplicationsController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter,
    TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, Entities.ISubscription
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
    private readonly IAuthorizationService authService;
    private readonly TModelConverter modelConverter;

    public ApplicationsController(TBusinessService businessService,
        IAuthorizationService authService,
        TModelConverter modelConverter)
        : base(businessService)
    {
        this.authService = authService;
        this.modelConverter = modelConverter;
    }

    // The attribute checks ViewApplications without any specific entity. Searching, paging and the
    // optional name filter are all done by the business service, and its paginated response is
    // returned unchanged.
    [RequirePermission(CommonPermissions.ViewApplications)]
    [HttpGet]
    public async Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> List(PaginatedSearchParams searchParams, string? name)
    {
        return await BusinessService.GetApplicationsAsync(searchParams, name);
    }

    // Creation has no existing entity to check against, so permission here comes from the
    // attribute alone.
    [RequirePermission(CommonPermissions.ManageMembers)]
    [HttpPost]
    public async Task<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>> Post([FromBody] ApplicationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data)
    {
        var app = await BusinessService.CreateApplicationAsync(data);
        // Subscriptions are loaded for the new application so that the returned model is built
        // from the same inputs Get uses.
        var authorizations = await BusinessService.GetAgentSubscriptionsAsync(app);
        return modelConverter.ToModel(app, RequestSubscription, authorizations);
    }


    // The application is loaded before the check because RequirePermissionAsync takes the entity.
    // TransformEnum maps the shared CommonPermissions value to the host's TPermissions type.
    [HttpGet("{id}")]
    public async Task<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>> Get(Guid id)
    {
        var app = await BusinessService.GetApplicationAsync(id);
        await authService.RequirePermissionAsync(User, app, CommonPermissions.ViewApplications.TransformEnum<CommonPermissions, TPermissions>());
        var authorizations = await BusinessService.GetAgentSubscriptionsAsync(app);
        return modelConverter.ToModel(app, RequestSubscription, authorizations);
    }

    // Asks for ManageMembers on the specific application, the same permission Post takes through
    // its attribute without an entity.
    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var app = await BusinessService.GetApplicationAsync(id);
        await authService.RequirePermissionAsync(User, app, CommonPermissions.ManageMembers.TransformEnum<CommonPermissions, TPermissions>());
        // The permission check runs before the delete, so nothing is removed unless the check
        // completes.
        await BusinessService.DeleteApplicationAsync(app);
    }

    // Only the controller-level HasBasicPermissions policy applies here; no RequirePermission
    // attribute or per-entity check is made. The result comes straight from the business service.
    [HttpGet("name-availability")]
    public async Task<bool> CheckNameAvailability(string name)
    {
        return await BusinessService.IsApplicationNameAvailableAsync(name);
    }
}
