/*
 * An authorization filter that forbids the request when app sign-up is off, or when sign-up
 * requires a certificate. Only requests for sign-up without a certificate get through.
 */
using Melsano.Psc.Site.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class RequireUncertifiedAppSignUpEnabledAttribute : Attribute, IAuthorizationFilter
	{
		public void OnAuthorization(AuthorizationFilterContext context)
		{
			var generalConfig = context.HttpContext.RequestServices.GetRequiredService<IOptions<AppGeneralConfig>>().Value;
			// A request passes only when AppSignUpEnabled is true and
			// RequireCertificateForAppSignUp is false.
			if (!generalConfig.AppSignUpEnabled || generalConfig.RequireCertificateForAppSignUp)
			{
				context.Result = new ForbidResult();
			}
		}
	}
}
