/*
 * Supports access-ticket authorization for controller actions. ShouldAuthorizeByAccessTicket reads
 * the endpoint's controller action metadata to decide whether AuthorizeByAccessTicketAttribute
 * applies. ValidateRequest checks the access_ticket query value against the path and query that
 * the provider says the ticket authorizes.
 */
using System;
using System.Linq;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Authorization
{
    internal static class AuthorizationHelper
    {
        public static bool ShouldAuthorizeByAccessTicket(AuthorizationHandlerContext context, HttpContext httpContext,
            Func<IAuthorizationRequirement, bool> keepPending)
        {
            var endpoint = httpContext.GetEndpoint();

            // Endpoints without a controller action descriptor, such as those outside MVC, are
            // never treated as ticket-authorized.
            if (endpoint?.Metadata.OfType<ControllerActionDescriptor>().SingleOrDefault() is not { } actionDescriptor)
                return false;

            if (actionDescriptor.MethodInfo.IsDefined(typeof(AuthorizeByAccessTicketAttribute), inherit: true))
            {
                // When the action method itself carries the attribute, every pending requirement
                // that keepPending does not keep is marked succeeded; ToList takes a snapshot
                // because Succeed changes the pending set.
                foreach (var requirement in context.PendingRequirements
                             .Where(r => !keepPending(r)).ToList())
                {
                    context.Succeed(requirement);
                }

                return true;
            }

            // If only the controller carries the attribute, this returns true but succeeds no
            // requirements, so settling them is left to the caller.
            return actionDescriptor.ControllerTypeInfo.IsDefined(typeof(AuthorizeByAccessTicketAttribute),
                inherit: true);
        }

        public static bool ValidateRequest(IAccessTicketProvider accessTicketProvider, HttpRequest request,
            ILogger logger)
        {
            if (request.Query["access_ticket"].FirstOrDefault() is not { } accessTicket)
            {
                logger.LogTrace("No access ticket provided");
                return false;
            }

            // A null authorizedPath from the provider means the ticket is invalid or expired.
            var (authorizedPath, authorizedQuery) = accessTicketProvider.Validate(accessTicket);
            if (authorizedPath is null)
            {
                logger.LogTrace("Invalid or expired access ticket: {AccessTicket}", accessTicket);
                return false;
            }

            var accessedPath = request.Path.Value;
            var accessedQuery = request.Query;

            // The path must match exactly, and each authorized query pair must appear with an
            // equal value, while extra request parameters are allowed: a ticket for /files?id=5
            // accepts /files?id=5&x=1 but rejects /files?id=6.
            if (authorizedPath != accessedPath || authorizedQuery.Any(
                    p => !accessedQuery.ContainsKey(p.Key) || accessedQuery[p.Key] != p.Value))
            {
                // Rebuilds the authorized query as text only for the trace message.
                var formattedAuthorizedQuery = authorizedQuery.Count is 0
                    ? ""
                    : '?' + string.Join("&", authorizedQuery.Select(q => $"{q.Key}={q.Value}"));

                logger.LogTrace(
                    "Access ticket request path mismatch -- authorized: {AuthorizedPath}{AuthorizedQuery}, accessed: {AccessedPath}{AccessedQuery}",
                    authorizedPath, formattedAuthorizedQuery, accessedPath, request.QueryString);

                return false;
            }

            logger.LogTrace("Valid access ticket given for path {AccessedPath}", accessedPath);

            return true;
        }
    }
}
