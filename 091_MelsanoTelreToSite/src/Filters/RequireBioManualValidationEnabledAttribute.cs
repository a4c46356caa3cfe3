using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Filters
{
	/// <summary>
	/// Rejects every request on the decorated controller with a BioDisabled API error while manual
	/// validations are switched off at the instance (Bio:ManualValidation:Enabled).
	/// </summary>
	public class RequireBioManualValidationEnabledAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext context)
		{
			var bioConfig = context.HttpContext.RequestServices.GetRequiredService<IOptions<BioConfig>>();
			if (!bioConfig.Value.ManualValidation.Enabled)
			{
				throw new ApiException(ErrorCodesV2.BioDisabled, "Manual validations are disabled.");
			}
		}
	}
}
