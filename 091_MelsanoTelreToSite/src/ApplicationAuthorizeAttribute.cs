using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using NLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Melsano.TelreTo.Site {

    /// <summary>
    /// Filter that authorizes the controller based on the current user
    /// </summary>
    public class ApplicationAuthorizeAttribute : AuthorizeAttribute {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public override async Task OnAuthorizationAsync(HttpActionContext actionContext, CancellationToken cancellationToken) {
            var swTotal = Stopwatch.StartNew();

            // AllowAnonymous on either the action or the controller bypasses every check below.
            if (skipAuthorization(actionContext)) {
                // do nothing
                logger.Info($"Request authorized for free in {swTotal.ElapsedMilliseconds}ms");
                return;
            }

            if (authorizeByDownloadTicket(actionContext)) {
                // do nothing - we authorize download of a file if its associated request id is found
                logger.Info($"Request authorized by download ticket in {swTotal.ElapsedMilliseconds}ms");
                return;
            }            

            var owinPrincipal = actionContext.RequestContext.Principal as ClaimsPrincipal;
            // A null principal, or one that is not a ClaimsPrincipal, fails here with an exception
            // instead of a 401.
            if (!owinPrincipal.Identity.IsAuthenticated) {
                // route not authenticated
                logger.Info($"Request not authenticated in {swTotal.ElapsedMilliseconds}ms");
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return;
            }

            var sw = Stopwatch.StartNew();
            // SingleOrDefault throws if the token carries more than one TokenResetCount claim; a
            // missing claim gives null.
            var principalClaimResetCount = (from c in owinPrincipal.Claims where c.Type == "TokenResetCount" select c.Value).SingleOrDefault();

            logger.Info($"Found user claims {sw.ElapsedMilliseconds}ms");

            sw.Restart();
            var userManager = actionContext.Request.GetOwinContext().GetUserManager<ApplicationUserManager>();
            var user = await userManager.FindByIdAsync(owinPrincipal.Identity.GetUserId());
            logger.Info($"Found user by id in {sw.ElapsedMilliseconds}ms");

            if (user == null) {
                // the user no longer exists - return 401 to prompt the user to login again
                logger.Info($"Request not authenticated due to unknown user in {swTotal.ElapsedMilliseconds}ms");
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return;
            }

            // check if user had its token reset since the token was issued            
            sw.Restart();
            // user is known to be non-null here; an unknown id was answered with 401 above.
            var userResetCount = await userManager.GetClaimsAsync(user.Id);
            var userClaimResetCount = (from c in userResetCount where c.Type == "TokenResetCount" select c.Value).SingleOrDefault();

            // Comparing the token's reset count with the stored one invalidates every token issued
            // before a reset. Both missing (null == null) passes.
            if (userClaimResetCount != principalClaimResetCount) {
                // the user must have reset its token - return 401 to prompt the user to login again
                logger.Info($"Request not authenticated due to TokenResetCount in {swTotal.ElapsedMilliseconds}ms");
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return;
            }

            // finally, persist the user to the requests in case the controller needs it
            // be aware that the request user must match the authentication user (allows impersonation)
            // http://dotnet.dzone.com/news/impersonation
            logger.Info($"Authenticated user claims in {sw.ElapsedMilliseconds}ms");
            // Roles are exposed by role id, not role name, so IsInRole checks must use ids.
            actionContext.Request.GetRequestContext().Principal = new GenericPrincipal(owinPrincipal.Identity, user.Roles.Select(r => r.RoleId).ToArray());
            actionContext.Request.SetCurrentUser(user);

            logger.Info($"Request with authenticated user finished in {swTotal.ElapsedMilliseconds}ms");
        }

        private static bool skipAuthorization(HttpActionContext actionContext) {
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any();
        }

        private static bool authorizeByDownloadTicket(HttpActionContext actionContext) {
            return actionContext.ActionDescriptor.GetCustomAttributes<AuthorizeByDownloadTicketAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AuthorizeByDownloadTicketAttribute>().Any();
        }
    }


    // https://neudesic.com/blog/web-api-claims-based-authorization
    public class ClaimsAuthorizationAttribute : AuthorizationFilterAttribute {
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }

        public ClaimsAuthorizationAttribute(string claimType, object claimValue) {
            this.ClaimType = claimType;
            this.ClaimValue = claimValue.ToString();
        }

        /// <summary>
        /// Only sets a 401 response; the returned task carries no outcome of its own. An
        /// unauthenticated caller and one lacking the claim both get 401.
        /// </summary>
        public override Task OnAuthorizationAsync(HttpActionContext actionContext, CancellationToken cancellationToken) {
            var owinPrincipal = actionContext.RequestContext.Principal as ClaimsPrincipal;
            if (!owinPrincipal.Identity.IsAuthenticated) {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return Task.FromResult(0);
            }

            if (!owinPrincipal.HasClaim(x => x.Type == ClaimType && x.Value == ClaimValue)) {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return Task.FromResult(0);
            }

            return Task.FromResult(0);
        }
    }
}
