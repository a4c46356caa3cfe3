/*
 * Action filter that has the scoped request context confirm that a normal subscription is
 * specified before the action runs; the check itself lives in RequestContext.
 */
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Filters
{
	public class RequireNormalSubscriptionAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext context)
		{
			var requestContext = context.HttpContext.RequestServices.GetRequiredService<RequestContext>();
			requestContext.EnsureNormalSubscriptionSpecified();
		}
	}
}
