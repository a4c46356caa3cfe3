/*
 * Serves user lookup and maintenance under api/users for the subscription named by the request, or
 * for the root when none is named. BusinessService and RequestSubscription come from the base
 * controller, and most actions load a user, fetch the user's subscription accesses and convert
 * both into a model through the model converter. The read actions pass those accesses to
 * validateAgentInSubscription, which applies the configured user discovery policy and reports a
 * user the caller may not see as not found. The Discovery action runs the same policy check but
 * returns the answer instead of throwing.
 */
using Grant.Id.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;


namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// The class-level HasBasicPermissions policy applies to every action, in addition to each action's
/// own permission requirement.
/// </summary>
[Route("api/users")]
[Authorize(Policy = "HasBasicPermissions")]
public class UsersController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TBusinessService: class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository: EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService: EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions> 
    where TSubscriptionMapper: EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache: EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter: EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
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
    private readonly IGrantIdUserService grantIdUserService;
    private readonly TParentIntegrationHelper parentIntegrationHelper;
    private readonly TModelConverter modelConverter;
    // Used by List, which picks its required permission at run time instead of through an
    // attribute.
    private readonly IAuthorizationService authService;
    // Supplies UserDiscoveryPolicy, read on every call to canRequestSubscriptionFindUser.
    private readonly IOptions<GeneralConfig> generalConfig;

    public UsersController(TBusinessService businessService, IGrantIdUserService grantIdUserService,
        TParentIntegrationHelper parentIntegrationHelper, TModelConverter modelConverter, 
        IAuthorizationService authService, IOptions<GeneralConfig> generalConfig) : base(businessService)
    {
        this.grantIdUserService = grantIdUserService;
        this.parentIntegrationHelper = parentIntegrationHelper;
        this.modelConverter = modelConverter;
        this.authService = authService;
        this.generalConfig = generalConfig;
    }

    [HttpGet]
    public async Task<PaginatedSearchResponse<TUserModel>> List([FromQuery] PaginatedSearchParams parameters, bool global = false)
    {
        // Requests without a subscription are checked against the root specifier.
        var specifier = RequestSubscription ?? SubscriptionSpecifier.Root;
        // Global listing needs the Read permission and returns users from the identity provider's
        // directory rather than from this application's user store.
        if (global)
        {
            await authService.RequirePermissionAsync(User, specifier, CommonPermissions.Read.TransformEnum<CommonPermissions, TPermissions>());
            return await BusinessService.GetGrantIdUsersAsync(parameters);
        }

        // Reaching this line means global is false, so the business service is always asked for
        // non-global users here.
        await authService.RequirePermissionAsync(User, specifier, CommonPermissions.FrameworkReadUsers.TransformEnum<CommonPermissions, TPermissions>());
        return await BusinessService.GetUsersAsync(parameters, global);
    }

    [HttpPost]
    [RequireParentIntegrationDisabled(true)]
    [RequirePermission(CommonPermissions.Read, false)]
    public async Task<TUserModel> Post([FromBody] TUserData data)
    {
        // After creating the user, its subscription accesses are loaded so the returned model
        // shows the user as seen from the request subscription.
        var user = await BusinessService.CreateUserAsync(data);
        var userSubs = await BusinessService.GetAgentSubscriptionsAsync(user);
        return modelConverter.ToModel(user, RequestSubscription, userSubs);
    }

    [HttpGet("{id}")]
    [RequirePermission(CommonPermissions.FrameworkReadUsers, false)]
    public async Task<TUserModel> Get(Guid id)
    {
        var user = await BusinessService.GetUserAsync(id);
        var userSubs = await BusinessService.GetAgentSubscriptionsAsync(user);
        // The discovery check runs after the user is loaded, so a user outside the caller's reach
        // fails with UserOrAgentNotFound rather than a permission error.
        validateAgentInSubscription(user.Id, userSubs);

        return modelConverter.ToModel(user, RequestSubscription, userSubs);
    }

    [HttpPut("{subject}")]
    [RequirePermission(CommonPermissions.Update, false)]
    public async Task<TUserModel> UpdateUser(string subject, [FromBody] TUserData data)
    {
        // The user is addressed by subject rather than id. The returned model is built the same
        // way as in Post.
        var user = await BusinessService.UpdateUserAsync(subject, data);
        var userSubs = await BusinessService.GetAgentSubscriptionsAsync(user);
        return modelConverter.ToModel(user, RequestSubscription, userSubs);
    }

    [HttpGet("subject/{subject}")]
    [RequirePermission(CommonPermissions.FrameworkReadUsers, false)]
    public async Task<TUserModel> GetBySubject(string subject)
    {
        // Same flow as Get(Guid), keyed by subject.
        var user = await BusinessService.GetUserBySubjectAsync(subject);
        var userSubs = await BusinessService.GetAgentSubscriptionsAsync(user);
        validateAgentInSubscription(user.Id, userSubs);

        return modelConverter.ToModel(user, RequestSubscription, userSubs);
    }

    [HttpGet("top-global")]
    [RequirePermission(CommonPermissions.Read, false)]
    public async Task<List<TUserModel>> ListTopGlobalUsers([FromQuery] string q, [FromQuery] int limit)
    {
        // Both the search text and the limit are forwarded to the business service unchanged.
        return await BusinessService.ListTopGrantIdUsersAsync(q, limit);
    }

    [HttpGet("parent/{subject}")]
    [RequirePermission(CommonPermissions.FrameworkReadUsers, false)]
    public async Task<TUserModel> Get(string subject)
    {
        // The model from the parent carries its own subscription list, so no separate subscription
        // lookup is needed. A missing Id is replaced by Guid.Empty, which appears only in the
        // not-found message.
        var userModel = await BusinessService.GetUserFromParentAsync(subject);
        validateAgentInSubscription(userModel.Id ?? Guid.Empty, userModel.Subscriptions);
        return userModel;
    }

    [HttpGet("{userId}/permissions")]
    [RequirePermission(CommonPermissions.FrameworkReadUsers, false)]
    public async Task<UserPermissionsResponse<TRoles, TRootRoles>> GetUserPermissionsOnRequestSubscription(Guid userId)
    {
        // Ensuring a subscription is specified comes first, so a request without one fails before
        // the user is loaded.
        BusinessService.EnsureSubscriptionSpecified();
        var user = await BusinessService.GetUserAsync(userId);
        return await BusinessService.GetUserPermissionsOnRequestSubscriptionAsync(user);
    }

    [HttpGet("{id}/discovery")]
    [RequirePermission(CommonPermissions.FrameworkReadUsers, false)]
    public async Task<UserDiscoveryResponse> Discovery(Guid id)
    {
        var user = await BusinessService.GetUserAsync(id);
        var userSubs = await BusinessService.GetAgentSubscriptionsAsync(user);
        // Unlike Get, this returns the policy outcome to the caller as a response instead of
        // throwing.
        var canFindUser = canRequestSubscriptionFindUser(userSubs);

        return modelConverter.ToUserDiscoveryResponse(canFindUser);
    }

    private bool canRequestSubscriptionFindUser(IEnumerable<TSubscriptionAccessModel> userSubs)
    {
        var specifier = RequestSubscription ?? SubscriptionSpecifier.Root;
        // AnySubscription always allows the lookup. SameSubscription allows it for a root
        // requester, and otherwise only when one of the user's accesses has the request
        // subscription's database id. For example, with request subscription X, a user with
        // accesses in X and Y is found, one only in Y is not, and one with no accesses is not. Any
        // other policy value throws NotImplementedException. Because IsRoot is tested first,
        // DbSubscriptionId.Value is read only for non-root specifiers.
        var canFindUser = generalConfig.Value.UserDiscoveryPolicy switch
        {
            UserDiscoveryPolicies.AnySubscription => true,
            UserDiscoveryPolicies.SameSubscription => specifier.IsRoot || userSubs.Any(s => s.SubscriptionId == specifier.DbSubscriptionId.Value),
            _ => throw new NotImplementedException($"User discovery policy {generalConfig.Value.UserDiscoveryPolicy} is not implemented")
        }; 
        return canFindUser;
    }

    private void validateAgentInSubscription(Guid userId, IEnumerable<TSubscriptionAccessModel> userSubs)
    {
        var canFindUser = canRequestSubscriptionFindUser(userSubs);
        if (!canFindUser)
        {
            // userId only feeds the error message and takes no part in the decision.
            throw new ApiException<TErrorCodes>(CommonErrorCodes.UserOrAgentNotFound.TransformEnum<CommonErrorCodes, TErrorCodes>(), $"User not found: {userId}");
        }
    }
}
