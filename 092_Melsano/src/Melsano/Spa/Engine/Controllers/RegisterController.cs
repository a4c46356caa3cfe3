/*
 * Exposes two POST endpoints for a caller who has already signed in: one registers the caller as a
 * user and one claims an invite code. The class allows anonymous access, so each action checks the
 * principal itself. Each returns 401 when the caller is not authenticated and 403 when the
 * identifying claim is absent. Registration requires a "sub" claim and hands the whole principal
 * to the business service. Claim access requires an agent id, initializes the business service for
 * that agent and the request subscription, and then claims the code. The work itself lives in the
 * business service held by the base controller.
 */
using System.Threading.Tasks;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// Because the class is AllowAnonymous, the actions inspect User themselves and choose between 401
/// and 403 rather than relying on an authorization policy.
/// </summary>
[AllowAnonymous]
[Route("api/register")]
public class RegisterController<TBusinessService,
                                TEntitiesRepository, TAppDbContext, TRoleAuthorizationService,
                                TSubscriptionMapper, TSubscriptionCache, TModelConverter,
                                TParentIntegrationHelper,
                                TSubscription, TAgent, TUser, TApplication,
                                TSubscriptionAccess, TApplicationKey,
                                TSubscriptionData, TSubscriptionModel,
                                TUserData, TUserModel,
                                TAuthorizationData, TRootAuthorizationData,
                                TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
                                TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions,
                                TBlobStorageFolders>
        : EngineBusinessController<TBusinessService,
                                   TSubscription, TAgent, TUser, TApplication,
                                   TSubscriptionAccess, TApplicationKey,
                                   TSubscriptionData, TSubscriptionModel,
                                   TUserData, TUserModel,
                                   TAuthorizationData, TRootAuthorizationData,
                                   TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
                                   TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TBusinessService : class,
        IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
            TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
            TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
            TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes,
        TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent,
        TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent,
        TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData,
        TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext,
        TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class,  TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess,
                                TEntityTypes, TRoles, TRootRoles>, new()

    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()

    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()

    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()

    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Only the business service is injected; the base controller takes it.
    public RegisterController(TBusinessService businessService) : base(businessService)
    {
    }

    [HttpPost]
    public async Task<IActionResult> Post()
    {
        // An unauthenticated request gets 401, so the client knows to sign in first.
        if (!User.Identity.IsAuthenticated)
        {
            return Unauthorized();
        }

        // "sub" is the standard subject claim identifying the signed-in principal. Without it the
        // caller is authenticated but cannot be registered, so the answer is 403 rather than 401.
        var subjectClaimExists = User.HasClaim(c => c.Type == "sub");
        if (!subjectClaimExists)
        {
            return Forbid();
        }

        // The full claims principal is passed, so the business service decides which claims to
        // take for the new user.
        await BusinessService.RegisterUserAsync(User);

        // Success returns an empty 200; any failure inside registration surfaces as an exception
        // instead.
        return Ok();
    }

    // The leading slash makes this route absolute, so the action answers at /api/claim-access and
    // not under the controller's api/register prefix.
    [HttpPost("/api/claim-access")]
    public async Task<IActionResult> ClaimAccess([FromBody] ClaimAccessRequest request)
    {
        if (!User.Identity.IsAuthenticated)
        {
            return Unauthorized();
        }

        // A null agent id means the principal has no agent claim, for example a signed-in user not
        // yet registered, and the request is refused with 403.
        var agentId = User.GetAgentId();
        if (agentId == null)
        {
            return Forbid();
        }

        // Initialization runs before the claim because ClaimInviteAsync receives only the code, so
        // the acting agent and subscription come from this call.
        await BusinessService.InitializeAsync(agentId.Value, RequestSubscription);

        // The claim code comes straight from the request body, and handling of an unknown or
        // already used code is left to the business service.
        await BusinessService.ClaimInviteAsync(request.ClaimCode);

        return Ok();
    }
}
