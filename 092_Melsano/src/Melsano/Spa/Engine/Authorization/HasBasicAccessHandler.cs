/*
 * Decides whether a request gets basic access, either by validating an access ticket or by
 * checking the signed-in user against the subscriptions they can reach. The handler first looks at
 * the endpoint's controller metadata. If a ticket attribute is found, the ticket check alone
 * decides the outcome. Otherwise the user must be authenticated, carry an agent id claim and not
 * be locked. The role authorization service must then return at least one permitted subscription
 * for the request's subscription, or for the root subscription when the request names none.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Authorization
{
    /// <summary>
    /// Handles only HasBasicAccessRequirement; all of the type parameters exist to name the
    /// concrete role authorization service and the entity types that service works with.
    /// </summary>
    public class HasBasicAccessHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions> :
        AuthorizationHandler<HasBasicAccessRequirement>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    {
        private ILogger<HasBasicAccessHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>> logger;
        private IAccessTicketProvider accessTicketProvider;
        private TRoleAuthorizationService roleAuthorizationService;
        private readonly IOptions<OidcConfig> oidcConfig;

        public HasBasicAccessHandler(IOptions<OidcConfig> oidcConfig, ILogger<HasBasicAccessHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>> logger, IAccessTicketProvider accessTicketProvider, TRoleAuthorizationService roleAuthorizationService)
        {
            this.logger = logger;
            this.accessTicketProvider = accessTicketProvider;
            this.roleAuthorizationService = roleAuthorizationService;
            this.oidcConfig = oidcConfig;
        }

        // Only ever calls Succeed and never Fail, so a false result leaves the requirement pending
        // for other handlers. Exceptions are logged and rethrown, so the authorization call fails
        // rather than silently denying access.
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, HasBasicAccessRequirement requirement)
        {
            try
            {
                if (handleRequirement(context, requirement))
                {
                    context.Succeed(requirement);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error handling HasBasicAccessRequirement requirement");
                throw;
            }
            return Task.CompletedTask;
        }

        // Returns true when access is granted. The checks run cheapest first, and each failure
        // returns false with a trace log, so later checks never run for an unauthenticated or
        // locked user.
        private bool handleRequirement(AuthorizationHandlerContext context, HasBasicAccessRequirement requirement)
        {
            HttpContext httpContext = null;
            // When the resource is not an HttpContext, the ticket path is skipped and httpContext
            // stays null, which later makes the subscription filter fall back to the root
            // subscription.
            if (context.Resource is HttpContext)
            {
                httpContext = (HttpContext)context.Resource;

                // Once the endpoint is marked for ticket authorization, the ticket check is the
                // whole decision: a failed ticket returns false rather than falling through to the
                // user checks.
                if (authorizeByAccessTicket(context, httpContext.GetEndpoint()))
                {
                    return AccessTicketAuthorizationRequirementHelper.ValidateRequest(this.accessTicketProvider, httpContext.Request, logger);
                }
            }

            if (!context.User.Identity.IsAuthenticated)
            {
                logger.LogTrace("User is not authenticated");
                return false;
            }

            if (!context.User.HasClaim((c) => c.Type == Claims.AgentId))
            {
                logger.LogTrace("No {ClaimType} claim", Claims.AgentId);
                return false;
            }

            // The locked check comes after the claim checks, so only an authenticated agent
            // identity is tested for a lock.
            if (context.User.IsLocked())
            {
                logger.LogTrace($"User is locked");
                return false;
            }

            var allSubscriptionsFilter = httpContext?.GetRequestSubscription();
            logger.LogTrace("Subscription filter: {SubscriptionFilter}", allSubscriptionsFilter?.ToString() ?? "(null)");
            // A request with no subscription, or a non-HTTP resource, is checked against the root
            // subscription.
            SubscriptionSpecifier subscriptionFilter = allSubscriptionsFilter ?? SubscriptionSpecifier.Root;

            var accessibleSubscriptions = roleAuthorizationService.GetSubscriptionPermissions(context.User, subscriptionFilter);

            // An empty result means no subscription under the filter grants the user anything; any
            // single entry is enough to pass.
            if (!accessibleSubscriptions.Any())
            {
                logger.LogTrace("User does not have access to subscription {SubscriptionSpecifier}", subscriptionFilter);
                return false;
            }

            logger.LogTrace("User has read access to subscription {SubscriptionSpecifier}", subscriptionFilter);

            return true;
        }

        // An attribute on the action method takes precedence and also succeeds the other pending
        // requirements, so the ticket alone authorizes the call. An attribute on the controller
        // class selects the ticket path but leaves the other requirements to their own handlers.
        // Endpoints without controller action metadata return false.
        private static bool authorizeByAccessTicket(AuthorizationHandlerContext context, Endpoint endpoint)
        {
            var controllerActionDescriptor = endpoint.Metadata.OfType<Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor>().SingleOrDefault();
            if (controllerActionDescriptor != null)
            {
                if (controllerActionDescriptor.MethodInfo.GetCustomAttributes(typeof(AuthorizeByAccessTicketAttribute), true).Length > 0)
                {
                    bypassOtherAuthorizationRequirements(context);
                    return true;
                }

                if (controllerActionDescriptor.ControllerTypeInfo.GetCustomAttributes(typeof(AuthorizeByAccessTicketAttribute), true).Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        // Marks as succeeded every pending requirement except this handler's own two requirement
        // types, so policies attached to the action do not also demand user-based checks.
        private static void bypassOtherAuthorizationRequirements(AuthorizationHandlerContext context)
        {
            // The list is copied because Succeed removes entries from PendingRequirements, and
            // changing that set while iterating it directly would throw.
            foreach (var pendingRequirement in context.PendingRequirements.ToList())
            {
                // These two are left pending: the basic requirement is settled by the ticket
                // result in handleRequirement, and the authentication requirement stays with its
                // own handler.
                if (pendingRequirement is HasBasicAccessRequirement || pendingRequirement is IsAuthenticatedRequirement)
                {
                    // Ignore other spe authorization requirements
                    continue;
                }

                context.Succeed(pendingRequirement);
            }
        }
    }
}
