using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Authorization;

/// <summary>
/// Document access validation on the anonymous routes that reach a document by its key: when the instance
/// validates document access and the document asks for it (DocumentService's rule), the request must carry
/// the access ticket issued for its path once the access code was checked ("access_ticket", issued by
/// GenerateDocumentInfoAccessTicketForAccessCodeAsync). A route that names no document (noDocumentKey) passes.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class AuthorizeDocumentValidationAttribute(bool noDocumentKey = false, string keyRouteName = "key") : Attribute, IAsyncActionFilter
{
	public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
	{
		var services = context.HttpContext.RequestServices;
		if (!noDocumentKey && context.RouteData.Values[keyRouteName] is string key
			&& services.GetRequiredService<IOptions<DocumentAccessValidationConfig>>().Value.Enabled)
		{
			var ip = context.HttpContext.Connection.RemoteIpAddress?.ToString();
			var validation = await services.GetRequiredService<DocumentService>().GetDocumentAccessValidationTypeForKeyAsync(key, ip);
			string ticket = context.HttpContext.Request.Query["access_ticket"];
			if (validation.Type != null && (ticket == null || services.GetRequiredService<IAccessTicketProvider>().Validate(ticket).Path != context.HttpContext.Request.Path.Value))
			{
				throw services.GetRequiredService<ExceptionBuilder>().Api(ErrorCodes.API_DOCUMENT_ACCESS_VALIDATION_FAILED);
			}
		}
		await next();
	}
}
