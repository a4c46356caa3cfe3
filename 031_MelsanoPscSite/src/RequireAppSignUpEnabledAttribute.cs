/*
 * An authorization filter for controllers or actions that forbids the request unless
 * AppSignUpEnabled is set in the general configuration. The setting is read from the request's
 * services on each request.
 */
using Melsano.Psc.Site.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class RequireAppSignUpEnabledAttribute : Attribute, IAuthorizationFilter
	{
		public void OnAuthorization(AuthorizationFilterContext context)
		{
			var generalConfig = context.HttpContext.RequestServices.GetRequiredService<IOptions<AppGeneralConfig>>().Value;
			if (!generalConfig.AppSignUpEnabled)
			{
				// Setting Result stops the pipeline before the action runs.
				context.Result = new ForbidResult();
			}
		}
	}
}
