/*
 * Action filter that lets a request through only with a valid bearer access token, and passes that
 * token's session code to the action through HttpContext.Items under "TelrivikCode".
 */
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Utilities
{
    public class AuthorizeWithAccessTokenAttribute : ActionFilterAttribute
    {

        public async override Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // Removes every occurrence of "Bearer" and trims, so both "Bearer xyz" and a bare
            // "xyz" give the token "xyz". A missing header gives null, which leads to a 401.
            var token = context.HttpContext.Request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer", "").Trim();
            if (String.IsNullOrEmpty(token))
            {
                context.Result = new UnauthorizedResult();
                return;
            }
            var sessionProvider = context.HttpContext.RequestServices.GetService<SessionProvider>();
            if(sessionProvider == null)
            {
                context.Result = new StatusCodeResult(StatusCodes.Status500InternalServerError);
                return;
            }
            var (isValid, code) = await sessionProvider.ValidateAccessTokenAsync(token);
            // Setting context.Result without calling next keeps the action from running; only a
            // valid token reaches next.
            if (!isValid)
            {
                context.Result = new UnauthorizedResult();
                return;
            }
            context.HttpContext.Items["TelrivikCode"] = code;
            await next();
        }
    }
}
