/*
 * Serves the caller's own profile under api/profile. The class allows anonymous access, so each
 * action does its own gatekeeping in the same order: it returns 401 when the caller is not
 * authenticated, then throws a MissingUser API error when the claims carry no agent id. Permission
 * lists are computed by the role authorization service from the caller's claims, and the
 * subscription lists come from the business service. Get also loads the stored user, refreshes it
 * from the current claims and combines all of these into one profile model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Profile;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers
{
    /// <summary>
    /// See documentation in <see cref="IBusinessService"/>.
    /// </summary>
    [AllowAnonymous]
    [Route("api/profile")]
    public class ProfileController<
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
        TBlobStorageFolders>
        : EngineBusinessController<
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
        where TBusinessService : class, IBusinessService<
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
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TUser : class, TAgent, IUser<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<
            TSubscription,
            TRoles>, new()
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
        where TUserData : EngineUserData<
            TAuthorizationData,
            TRootAuthorizationData,
            TRoles,
            TRootRoles>
        where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        private readonly TSubscriptionCache subscriptionCache;
        private readonly TParentIntegrationHelper parentIntegrationHelper;
        // Computes the caller's permissions on a given subscription from the claims principal. It
        // is used both for the request's own subscription and for the root.
        private readonly TRoleAuthorizationService roleAuthorizationService;
        // Used by Get to load the stored user entity for the caller's agent id.
        private readonly TEntitiesRepository entitiesRepository;
        private readonly TModelConverter modelConverter;

        public ProfileController(
            TBusinessService businessService,
            TSubscriptionCache subscriptionCache,
            TRoleAuthorizationService roleAuthorizationService,
            TParentIntegrationHelper parentIntegrationHelper,
            TEntitiesRepository entitiesRepository,
            TAppDbContext dbContext,
            TModelConverter modelConverter)
            : base(businessService)
        {
            this.subscriptionCache = subscriptionCache;
            this.parentIntegrationHelper = parentIntegrationHelper;
            this.roleAuthorizationService = roleAuthorizationService;
            this.entitiesRepository = entitiesRepository;
            this.modelConverter = modelConverter;
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet("permissions")]
        public IActionResult Permissions()
        {
            // Because the class allows anonymous access, this check is the only barrier against
            // unauthenticated callers. They get a bare 401 rather than an error body.
            if (!User.Identity!.IsAuthenticated)
            {
                return Unauthorized();
            }

            // An authenticated caller with no agent id in its claims has no user record yet. This
            // is reported as a MissingUser API error instead of a 401, so the client can tell "not
            // signed in" apart from "not registered".
            var agentId = User.GetAgentId();
            if (agentId == null)
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.MissingUser.TransformEnum<CommonErrorCodes, TErrorCodes>(), "Please call the register API");
            }

            // When the request names no subscription, permissions are reported for the root. For
            // example, a request without a subscription gets the same set as PermissionsOnRoot in
            // Get.
            var requestSubscription = HttpContext.GetRequestSubscription() ?? SubscriptionSpecifier.Root;
            return Ok(roleAuthorizationService.GetSubscriptionPermissions(User, requestSubscription));
        }
        
        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>>> Get()
        {
            if (!User.Identity!.IsAuthenticated)
            {
                return Unauthorized();
            }

            var agentId = User.GetAgentId();
            if (agentId == null)
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.MissingUser.TransformEnum<CommonErrorCodes, TErrorCodes>(), "Please call the register API");
            }

            // agentId.Value is safe here because the null case threw above.
            var user = await entitiesRepository.GetRequiredUserAsync(agentId.Value);
            // The user is refreshed from the current claims before the model is built, so Id and
            // IsLocked below are read from the user after this update.
            await BusinessService.UpdateUserInfoAsync(user, User);

            // AdminRoles comes straight from the caller's claims. PermissionsOnRoot is always
            // computed for the root, whatever subscription the request names, and is turned into a
            // list so it is fully built when returned.
            return new ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>
            {
                Id = user.Id,
                AdminRoles = User.GetRootRoles<TRootRoles>(),
                PermissionsOnRoot = roleAuthorizationService.GetSubscriptionPermissions(User, SubscriptionSpecifier.Root).ToList(),
                Subscriptions = await BusinessService.GetProfileSubscriptionsAsync(User),
                IsLocked = user.IsLocked,
            };
        }
        
        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet("subscriptions")]
        public async Task<ActionResult<List<TSubscriptionAccessDetailedModel>>> RefreshUserSubscriptions()
        {
            // Same authentication and registration checks as the other actions, in the same order,
            // so an unregistered caller never reaches the subscription lookup.
            if (!User.Identity!.IsAuthenticated)
            {
                return Unauthorized();
            }

            var agentId = User.GetAgentId();
            if (agentId == null)
            {
                throw new ApiException<TErrorCodes>(CommonErrorCodes.MissingUser.TransformEnum<CommonErrorCodes, TErrorCodes>(), "Please call the register API");
            }

            // This returns the same list that Get places in Subscriptions, without loading or
            // updating the user entity. The list converts implicitly to the ActionResult type.
            return await BusinessService.GetProfileSubscriptionsAsync(User);
        }
    }
}
