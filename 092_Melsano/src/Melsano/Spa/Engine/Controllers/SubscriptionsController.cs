/*
 * Exposes read, create and update endpoints for subscriptions under api/subscriptions, plus a
 * name-availability check. Each action hands the work to the business service, reached through
 * BusinessService from the base controller. It then converts the entity that comes back into a
 * TSubscriptionModel with the model converter, so no action returns entities directly. The
 * class-level View permission attribute covers every action, and the create and update actions add
 * the Add and Edit attributes on top of it. The update reads the existing subscription first and
 * passes it, with the new data, to the business service.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// The View requirement on the class applies to all actions here, including the name-availability
/// check. There is no [ApiController], so body and query sources are marked explicitly on the
/// parameters.
/// </summary>
[RequirePermission(CommonPermissions.View)]
[Route("api/subscriptions")]
public class SubscriptionsController<
    // business service
    TBusinessService,

    // persistence
    TEntitiesRepository, TAppDbContext,

    // support services
    TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter,
    TParentIntegrationHelper,

    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,

    // models
    TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,

    // enums
    TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : EngineBusinessController<TBusinessService,
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // models
    TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    //enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TBusinessService : class, IBusinessService<
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // models
    TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    //enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext,
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // attributes
    TAuthorizationData, TRootAuthorizationData,
    // enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // attributes
    TAuthorizationData, TRootAuthorizationData,
    // enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper,
    // entities
    TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
    // data
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
    // enums
    TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<
    // entities
    TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
    // data
    TAuthorizationData, TRootAuthorizationData,
    // enums
    TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext,
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // attributes
    TAuthorizationData, TRootAuthorizationData,
    // enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // data
    TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    // enums
    TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : ParentIntegration.EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    // data
    TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    // enums
    TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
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
    // Maps subscription entities to the API model; it is the only conversion these actions use.
    private readonly TModelConverter modelConverter;

    public SubscriptionsController(TBusinessService businessService, TModelConverter modelConverter) : base(businessService)
    {
        this.modelConverter = modelConverter;
    }

    // Returns whatever set GetSubscriptionsAsync yields; the Select is lazy and runs ToModel for
    // each subscription while the response is written.
    [HttpGet]
    public async Task<IEnumerable<TSubscriptionModel>> List()
    {
        var subscriptions = await BusinessService.GetSubscriptionsAsync();

        return subscriptions.Select(s => modelConverter.ToModel(s));
    }

    // What happens when no subscription has this id is decided by GetSubscriptionAsync; this
    // action passes its result straight to ToModel.
    [HttpGet("{id}")]
    public async Task<TSubscriptionModel> Get([FromRoute] Guid id)
    {
        var subscription = await BusinessService.GetSubscriptionAsync(id);

        var model = modelConverter.ToModel(subscription);

        return model;
    }

    // Creation carries the Add permission attribute besides the class-level View. The body binds
    // to the app's TSubscriptionData type, and the entity returned by CreateSubscriptionAsync is
    // what gets converted, not the input data.
    [RequirePermission(CommonPermissions.Add)]
    [HttpPost]
    public async Task<TSubscriptionModel> Post([FromBody] TSubscriptionData data)
    {
        var createdSub = await BusinessService.CreateSubscriptionAsync(data);

        var model = modelConverter.ToModel(createdSub);

        return model;
    }

    // id has no binding attribute and is bound from the matching route value. The current
    // subscription is fetched first because UpdateSubscriptionAsync takes the entity plus the new
    // data. The entity it returns replaces the local variable, so the response reflects the
    // update.
    [RequirePermission(CommonPermissions.Edit)]
    [HttpPut("{id}")]
    public async Task<TSubscriptionModel> Put(Guid id, [FromBody] TSubscriptionData data)
    {
        var subscription = await BusinessService.GetSubscriptionAsync(id);

        subscription = await BusinessService.UpdateSubscriptionAsync(subscription, data);

        var model = modelConverter.ToModel(subscription);

        return model;
    }

    // Passes both the requested name and the Id from the query string to
    // IsSubscriptionNameAvailableAsync, which holds the decision rule; only its boolean reaches
    // the response.
    [HttpGet("name-availability")]
    public async Task<CheckSubscriptionNameAvailabilityResponse> CheckNameAvailable([FromQuery] CheckSubscriptionNameAvailabilityRequest request)
    {
        var response = new CheckSubscriptionNameAvailabilityResponse
        {
            Available = await BusinessService.IsSubscriptionNameAvailableAsync(request.Name, request.Id)
        };

        return response;
    }
}
