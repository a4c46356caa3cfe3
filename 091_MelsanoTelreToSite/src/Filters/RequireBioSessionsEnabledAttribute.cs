/*
 * Action filter that rejects a request with an ApiException carrying the BioDisabled code when the
 * general app configuration has bio sessions switched off.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Filters
{
	public class RequireBioSessionsEnabledAttribute : ActionFilterAttribute
    {
		public override void OnActionExecuting(ActionExecutingContext context)
        {
            var appGeneralConfig = context.HttpContext.RequestServices.GetRequiredService<IOptions<AppGeneralConfig>>();
            if (!appGeneralConfig.Value.BioSessionsEnabled)
            {
                // Throwing from OnActionExecuting keeps the action from running; when the flag is
                // on, the filter returns and the pipeline continues.
                throw new ApiException(ErrorCodesV2.BioDisabled, "Bio sessions are disabled.");
            }
        }
	}
}
