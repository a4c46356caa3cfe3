/*
 * Exposes read endpoints through which a child deployment queries users, a user's subscription
 * access and subscriptions held here. Each action passes the subject, id or search parameters,
 * plus the optional namespace, straight to a child-specific method of the inherited
 * BusinessService. Two styles coexist. The original actions unwrap the service's
 * ParentIntegrationResponse and turn a null Model into an ApiException, while the v2 actions
 * return that wrapper whole. Responses use string-keyed engine models, and the long generic
 * parameter list is threaded into the base controller and its constraint set.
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
/// Relative action templates are appended to api/child-integration, so users becomes
/// api/child-integration/users. Templates beginning with a slash, as in the v2 actions, are
/// absolute and ignore this prefix. The constructor hands businessService to
/// EngineBusinessController, and the where clauses tie the type arguments together so the
/// repository, cache, converter and helper agree on the same subscription, agent, access and role
/// types.
/// </summary>
[Route("api/child-integration")]
[RequirePermission(CommonPermissions.AccessParentIntegration, false)]
public class ChildIntegrationController<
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
    TBusinessService businessService,
    TModelConverter modelConverter,
    TEntitiesRepository entitiesRepository) 
:EngineBusinessController<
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
    TPermissions>(businessService

)where TBusinessService : class,IBusinessService<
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
    where TSubscription : EngineSubscription,ISubscription
    where TAgent : class,IAgent<TSubscription,TSubscriptionAccess,TEntityTypes,TRoles,TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription,TSubscriptionAccess,TEntityTypes,TRoles,TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription,TSubscriptionAccess,TEntityTypes,TRoles,TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription,TRoles>, new()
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
    where TUserData : EngineUserData<TAuthorizationData,TRootAuthorizationData,TRoles,TRootRoles>
    where TUserModel:EngineUserModel<TSubscriptionAccessModel,TRootRoles>,new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>,new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Kept from the primary constructor; businessService is not stored here because the base class
    // receives it, and the actions reach it through BusinessService.
    private readonly TModelConverter modelConverter = modelConverter;
    private readonly TEntitiesRepository entitiesRepository = entitiesRepository;

    // GET api/child-integration/users binds PaginatedSearchParams from query-string fields. The
    // namespace is optional, so a missing one arrives as null and is passed on unchanged. The
    // service's paginated response is returned as-is, with no null check here.
    [HttpGet("users")]
    public async Task<PaginatedSearchResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUsers(
        [FromQuery] PaginatedSearchParams paramaters,
        [FromQuery]string? @namespace) =>
        await BusinessService.GetUsersForChildAsync(paramaters,@namespace);

    /// <summary>
    /// Retrieves access to a subscription hosted in the parent repo. 
    /// </summary>
    /// <param name="subject">The subject the remote user</param>
    /// <param name="namespace">The remote (child) subscription name</param>
    [HttpGet]
    public async Task<EngineUserModel<EngineSubscriptionAccessModel<string>, string>> GetUserAccess([FromQuery] string subject, [FromQuery]string? @namespace) => 
        (await BusinessService.GetUserAccessForChildAsync(subject,@namespace)).Model
            ?? throw new ApiException<TErrorCodes>(
                EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.UserNotFound, null),
                "User not found with subject: " + subject);

    // GET /api/v2/child-integration performs the same lookup as GetUserAccess but returns the
    // ParentIntegrationResponse whole. A missing user therefore reaches the caller as a response
    // whose Model is null, instead of as the UserNotFound ApiException the older action throws.
    [HttpGet("/api/v2/child-integration")]
    public async Task<ParentIntegrationResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUserAccess2([FromQuery] string subject, [FromQuery] string? @namespace) =>
        await BusinessService.GetUserAccessForChildAsync(subject, @namespace);

    /// <summary>
    /// Retrieves access to a subscription hosted in the parent repo. 
    /// </summary>
    /// <param name="subject">The subject the remote user</param>
    /// <param name="namespace">The remote (child) subscription name</param>
    [HttpGet("detailed")]
    public async Task<EngineUserModel<EngineSubscriptionAccessModel<string>, string>> GetUserAccessDetailed([FromQuery] string subject,[FromQuery]string? @namespace) =>
        await BusinessService.GetUserAccessDetailedForChildAsync(subject,@namespace);
    
    // Returns the service's sequence directly, so an empty result is sent as an empty collection
    // rather than as an error, unlike the single-subscription lookup below.
    [HttpGet("subscriptions")]
    public async Task<IEnumerable<EngineSubscriptionModel>> GetSubscriptions([FromQuery] string? @namespace) =>
        await BusinessService.GetSubscriptionsForChildAsync(@namespace);

    // The id comes from the route segment and the namespace from the query string. The service
    // result's Model is unwrapped. A null Model becomes an ApiException whose code is
    // CommonErrorCodes.SubscriptionNotFound, passed through EnumConversion.TransformEnum to obtain
    // a TErrorCodes value.
    [HttpGet("subscriptions/{id}")]
    public async Task<EngineSubscriptionModel> GetSubscription([FromRoute]Guid id, [FromQuery]string? @namespace) => 
        (await BusinessService.GetSubscriptionForChildAsync(id,@namespace)).Model
            ?? throw new ApiException<TErrorCodes>(
                EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.SubscriptionNotFound, null),
                "The requested subscription was not found for this child");

    // Absolute v2 route that returns the ParentIntegrationResponse unchanged, leaving the caller
    // to inspect Model rather than receiving the SubscriptionNotFound exception.
    [HttpGet("/api/v2/child-integration/subscriptions/{id}")]
    public async Task<ParentIntegrationResponse<EngineSubscriptionModel>> GetSubscription2([FromRoute] Guid id, [FromQuery] string? @namespace) =>
        await BusinessService.GetSubscriptionForChildAsync(id, @namespace);
}
