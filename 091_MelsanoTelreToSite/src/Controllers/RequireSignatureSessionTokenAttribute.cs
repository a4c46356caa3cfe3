/*
 * Action filter that rejects a request unless its X-Signature-Session-Token header carries a
 * valid, unexpired token, then stores the token's session ID on the HttpContext for the action to
 * read.
 */
using System;
using System.Linq;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Controllers;

public class RequireSignatureSessionTokenAttribute : Attribute, IActionFilter {
	public void OnActionExecuting(ActionExecutingContext context) {
		// A missing header and a header whose first value is empty are treated the same, and only
		// the first value is validated.
		if (!context.HttpContext.Request.Headers.TryGetValue("X-Signature-Session-Token", out var headerValues) || string.IsNullOrEmpty(headerValues.FirstOrDefault()))
			throw new ApiException(ErrorCodesV2.SignatureSessionTokenRequired, "A signature session token is required");
		var signatureSessionTokenProvider = context.HttpContext.RequestServices.GetRequiredService<SignatureSessionTokenProvider>();
		if (!signatureSessionTokenProvider.TryValidate(headerValues.First()!, out var expired, out var sessionId))
			throw new ApiException(ErrorCodesV2.SignatureSessionTokenBad, "Bad signature session token");
		// Expiry is checked only after validation succeeds, so a malformed token reports Bad
		// rather than Expired.
		if (expired)
			throw new ApiException(ErrorCodesV2.SignatureSessionTokenExpired, "Expired signature session token");
		context.HttpContext.SetSignatureSessionId(sessionId);
	}
	public void OnActionExecuted(ActionExecutedContext context) {
	}
}
