/*
 * Decides the IsAuthenticatedRequirement for each request. When the resource is an HttpContext
 * whose controller action or controller carries AuthorizeByAccessTicketAttribute,
 * AccessTicketAuthorizationRequirementHelper checks the request's access ticket and that alone
 * decides the outcome. Otherwise the user must be authenticated, hold an AgentId claim and not be
 * locked. An action-level ticket attribute also marks every other pending requirement as met, so
 * on that action the ticket alone authorizes the request.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Logging;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Authorization;

public class IsAuthenticatedRequirement : IAuthorizationRequirement {
}
public class IsAuthenticatedHandler : AuthorizationHandler<IsAuthenticatedRequirement> {

    readonly ILogger<IsAuthenticatedHandler> logger;
    readonly IAccessTicketProvider accessTicketProvider;

    public IsAuthenticatedHandler(ILogger<IsAuthenticatedHandler> logger,
                                  IAccessTicketProvider accessTicketProvider)
    {
        this.logger = logger;
        this.accessTicketProvider = accessTicketProvider;
    }

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, IsAuthenticatedRequirement requirement) {
        try {
            if (handleRequirement(context, requirement)) {
                context.Succeed(requirement);
            }
        } catch (System.Exception ex) {
            logger.LogError(ex, "Error handling IsAuthenticatedRequirement requirement");
            // Rethrowing after logging lets the error reach the authorization pipeline, so it is
            // not just left as an unmet requirement.
            throw;
        }

        return Task.CompletedTask;
    }

    bool handleRequirement(AuthorizationHandlerContext context, IsAuthenticatedRequirement requirement) {
        var httpContext = context.Resource as HttpContext;

        // The ticket path is checked first and its result is final. On a ticket endpoint, an
        // invalid ticket fails here and does not fall back to the identity and claim checks below.
        if (httpContext != null && shouldAuthorizeByAccessTicket(context, httpContext)) {
            return AccessTicketAuthorizationRequirementHelper.ValidateRequest(this.accessTicketProvider, httpContext.Request, logger);    
        }

        if (!context.User.Identity.IsAuthenticated) {
            logger.LogTrace("User is not authenticated");
            return false;
        }

        if (!context.User.HasClaim(c => c.Type == Claims.AgentId)) {
            logger.LogTrace("No {ClaimType} claim", Claims.AgentId);
            return false;
        }

        if (context.User.IsLocked()) {
            logger.LogTrace("User is locked");
            return false;
        }

        logger.LogTrace("User is authenticated");
        return true;
    }

    private static bool shouldAuthorizeByAccessTicket(AuthorizationHandlerContext context, HttpContext httpContext) {
        var cad = httpContext.GetEndpoint()
                             .Metadata
                             .OfType<ControllerActionDescriptor>()
                             .SingleOrDefault();

        if (cad != null) {
            var actionTicketAuthorizationRequirement = cad.MethodInfo.GetCustomAttributes(typeof(AuthorizeByAccessTicketAttribute), true).Any();
            if (actionTicketAuthorizationRequirement) {
                bypassOtherAuthorizationRequirements(context);
                return true;
            }

            // A controller-level attribute also switches to ticket validation, but unlike the
            // action-level one it leaves the other requirements to their own handlers.
            var controllerTicketAuthorizationRequirement = cad.ControllerTypeInfo.GetCustomAttributes(typeof(AuthorizeByAccessTicketAttribute), true).Any();
            if (controllerTicketAuthorizationRequirement) {
                return true;
            }
        }

        return false;
    }

    private static void bypassOtherAuthorizationRequirements(AuthorizationHandlerContext context) {
        // ToList takes a snapshot because Succeed removes each requirement from
        // PendingRequirements while the loop runs. This requirement itself is skipped so that the
        // ticket result still decides it.
        foreach (var pendingRequirement in context.PendingRequirements.ToList()) {
            if (pendingRequirement is not IsAuthenticatedRequirement) {
                context.Succeed(pendingRequirement);
            }
        }
    }
}
