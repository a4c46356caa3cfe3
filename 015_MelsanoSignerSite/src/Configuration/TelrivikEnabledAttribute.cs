using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Refuses the telriVik routes (FeatureDisabled) while the module is switched off (Telrivik:Enabled).
/// </summary>
public class TelrivikEnabledAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var services = context.HttpContext.RequestServices;
        if (!services.GetRequiredService<IOptions<TelrivikConfig>>().Value.Enabled)
            throw services.GetRequiredService<ExceptionBuilder>().Api(ErrorCodes.FeatureDisabled);
    }
}
