/*
 * Web API authorization filter: an unauthenticated caller gets 401, and an authenticated one gets
 * 403 unless a single claim matches both the configured type and value. Otherwise the request goes
 * on to the action.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Melsano.CommonWebApi
{
    /// <summary>
    /// Attribute for authorize users with specific claims in Web Api
    /// </summary>
    public class ClaimsAuthorizationAttribute : AuthorizationFilterAttribute
    {
        /// <summary>
        /// Claim type
        /// </summary>
        public string ClaimType { get; set; }

        /// <summary>
        /// Claim value
        /// </summary>
        public string ClaimValue { get; set; }


        public ClaimsAuthorizationAttribute(string claimType, object claimValue)
        {
            ClaimType = claimType;
            // The value is stored as its string form, so passing the integer 5 matches a claim
            // whose value is "5".
            ClaimValue = claimValue.ToString();
        }

        public override Task OnAuthorizationAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            var principal = actionContext.RequestContext.Principal as ClaimsPrincipal;
            if (!principal.Identity.IsAuthenticated)
            {
                // Setting Response stops the pipeline, so the action never runs.
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return Task.FromResult(0);
            }

            // Type and value must match on the same claim, and == compares the strings ordinally
            // and case-sensitively.
            if (!principal.HasClaim(x => x.Type == ClaimType && x.Value == ClaimValue))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden);
                return Task.FromResult(0);
            }

            // With Response left unset, Web API goes on to execute the action.
            return Task.FromResult(0);
        }
    }
}
