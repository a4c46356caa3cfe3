/*
 * Grants a requirement for a single permission by asking the role authorization service whether
 * the current user holds that permission on a target resource. The target is the root subscription
 * when the requirement asks for root. Otherwise it is the request's subscription for HTTP
 * requests, falling back to root when the request names none. For any other resource type, the
 * authorization context's resource is passed through unchanged. The outcome is logged at trace
 * level and only a positive answer marks the requirement as succeeded.
 */
using System.Threading.Tasks;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Authorization
{
    public class HasPermissionRequirementHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions> : AuthorizationHandler<HasPermissionRequirement<TPermissions>>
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
        private readonly ILogger<HasPermissionRequirementHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>> logger;
        private readonly TRoleAuthorizationService roleAuthorizationService;

        public HasPermissionRequirementHandler(
            ILogger<HasPermissionRequirementHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>> logger,
            TRoleAuthorizationService roleAuthorizationService)
        {
            this.logger = logger;
            this.roleAuthorizationService = roleAuthorizationService;
        }

        // Never calls Fail, so a missing permission leaves the requirement pending and other
        // handlers may still succeed it. Errors are logged and rethrown instead of being turned
        // into a denial.
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, HasPermissionRequirement<TPermissions> requirement)
        {
            try
            {
                if (handleRequirement(context, requirement))
                {
                    context.Succeed(requirement);
                }
            }
            catch (System.Exception ex)
            {
                logger.LogError(ex, "Error handling HasSubscriptionAccess requirement");
                throw;
            }
            return Task.CompletedTask;
        }

        // Picks the resource in priority order, root flag first and then the HTTP request's
        // subscription, and delegates the permission decision to the role authorization service.
        private bool handleRequirement(AuthorizationHandlerContext context, HasPermissionRequirement<TPermissions> requirement)
        {
            object resource = context.Resource;
            // OnRoot overrides whatever resource the caller supplied, so root-level permissions
            // are checked even on subscription-scoped requests.
            if (requirement.OnRoot)
            {
                resource = SubscriptionSpecifier.Root;
            }
            else
            {
                // A resource that is not an HttpContext is neither inspected nor replaced; the
                // service receives it exactly as given, which lets code that authorizes against
                // its own resource object use this requirement.
                if (context.Resource is HttpContext)
                {
                    var httpContext = (HttpContext)context.Resource;
                    // For example, a request that names no subscription is checked against the
                    // root subscription, the same fallback the basic access handler uses.
                    resource = httpContext.GetRequestSubscription() ?? SubscriptionSpecifier.Root;
                }
            }


            // The permission and resource are also interpolated into the trace messages below, so
            // their ToString output is what appears in the logs.
            if (!roleAuthorizationService.HasPermission(context.User, requirement.RequiredPermission, resource))
            {
                logger.LogTrace($"User does not have {requirement.RequiredPermission} permission to {resource}");
                return false;
            }

            logger.LogTrace($"User has {requirement.RequiredPermission} permission to {resource}");
            return true;
        }
    }
}
