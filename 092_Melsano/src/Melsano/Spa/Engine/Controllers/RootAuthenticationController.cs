/*
 * Handles anonymous root sign-in. A POST carrying the root password is checked by the root
 * authentication service. On success, the business service supplies the root user, a token with
 * its expiry is issued, and a root profile is assembled. The profile combines the user's root
 * roles, the permissions those roles grant on the root scope as computed by the role authorization
 * service, and the subscriptions listed by the subscription cache, each converted to a detailed
 * model. The long generic parameter list is passed through to the base business controller, so the
 * concrete app decides the entity, model and enum types.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.RootAuthentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// [AllowAnonymous] is needed because callers reach this endpoint before they hold any token, so
/// access is decided by the password check inside Login rather than by the authorization pipeline.
/// </summary>
[AllowAnonymous]
[Route("api/root-auth")]
public class RootAuthenticationController<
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
    // Validates the root password and issues the root token; Login makes both calls, in that
    // order.
    private readonly IRootAuthenticationService rootAuthenticationService;
    private readonly IPasswordHasher<TUser> passwordHasher;
    // Computes the permission set that the root roles grant, which fills PermissionsOnRoot.
    private readonly TRoleAuthorizationService roleAuthorizationService;
    // Source of the subscriptions placed in the root profile.
    private readonly TSubscriptionCache subscriptionCache;
    private readonly TModelConverter modelConverter;

    // All dependencies arrive by injection; businessService goes to the base class, and the
    // methods below reach it through BusinessService.
    public RootAuthenticationController(
        TBusinessService businessService,
        IRootAuthenticationService rootAuthenticationService,
        TRoleAuthorizationService roleAuthorizationService,
        IPasswordHasher<TUser> passwordHasher,
        TSubscriptionCache subscriptionCache,
        TModelConverter modelConverter) : base(businessService)
    {
        this.rootAuthenticationService = rootAuthenticationService;
        this.passwordHasher = passwordHasher;
        this.roleAuthorizationService = roleAuthorizationService;
        this.subscriptionCache = subscriptionCache;
        this.modelConverter = modelConverter;
    }

    // The rate-limit attribute is configured with a limit of 3 per 5 seconds under the root-auth
    // identifier.
    [HttpPost]
    [RequestRateLimit(Identifier = "root-auth", Limit = 3, Seconds = 5)]
    public async Task<RootAuthenticationResponse<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>>
        Login([FromBody] RootAuthenticationRequest request)
    {
        // The response starts empty; on failure only Result is set, so the token, expiry and
        // profile stay at their defaults.
        var response = new RootAuthenticationResponse<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>();

        // The password is checked before anything else, so a wrong password never loads the root
        // user and never issues a token. Failure is reported in the body as RootLoginResult.Failed
        // rather than as an HTTP error status.
        if (!rootAuthenticationService.ValidatePassword(request.RootPassword))
        {
            response.Result = RootLoginResult.Failed;

            return response;
        }

        // Only reached after a valid password; the returned user's Id and root roles fill the
        // profile below.
        var rootUser = await BusinessService.GetOrCreateRootUserAsync();

        // Token and expiry come back together from one call, so ExpiresOn always describes the
        // token being returned.
        var (token, expiresOn) = rootAuthenticationService.IssueToken();

        response.Result = RootLoginResult.Success;
        response.RootToken = token;
        response.ExpiresOn = expiresOn;

        // PermissionsOnRoot passes an empty collection for subscription-level roles, so the
        // permissions come from the root roles alone, evaluated against the Root specifier. Each
        // cached subscription goes through ToDetailedModel. The [.. x] spreads copy each sequence
        // into a new collection at this moment, so later changes to the cache or the user's roles
        // do not alter this response.
        response.RootProfile = new()
        {
            Id = rootUser.Id,
            AdminRoles = [.. rootUser.AllRootRoles],
            PermissionsOnRoot = [.. roleAuthorizationService.GetSubscriptionPermissions([], rootUser.AllRootRoles, SubscriptionSpecifier.Root)],
            Subscriptions = [.. subscriptionCache.List().Select(sub => modelConverter.ToDetailedModel(null!, sub))]
        };

        return response;
    }

    public class PasswordHashRequest
    {
        public string Password { get; set; }
    }

    public class PasswordHashResponse
    {
        public string HashedPassword { get; set; }
    }
}
