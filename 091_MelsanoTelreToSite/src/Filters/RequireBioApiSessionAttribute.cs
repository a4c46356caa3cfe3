/*
 * Action filter that loads Bio API session attributes into the scoped request context before the
 * action runs.
 */
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Filters
{
	public class RequireBioApiSessionAttribute : ActionFilterAttribute
	{
		public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			var rc = context.HttpContext.RequestServices.GetRequiredService<RequestContext>();
			// This is awaited before next(), so loading finishes first, or its exception stops the
			// action.
			await rc.LoadBioApiSessionAttributesAsync();
			await next();
		}
	}
}
