/*
 * Handles a provider callback carrying code and state and redirects the browser to the site's
 * signature session page. The state is unwrapped by ITrustServicesManager into a
 * CloudCertAuthState. The subscription id, language and token from that state select the target
 * path, and code and state are forwarded unchanged apart from URL escaping.
 */
using Melsano.Pki.BrazilTrustServices;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

[Route("tsp-callback")]
[AllowAnonymous]
public class TspCallbackController(
    ITrustServicesManager trustServicesManager,
    SubscriptionCache subscriptionCache,
    IOptions<GeneralConfig> generalConfig
) : ControllerBase
{
    private readonly ITrustServicesManager trustServicesManager = trustServicesManager;
    private readonly SubscriptionCache subscriptionCache = subscriptionCache;
    private readonly IOptions<GeneralConfig> generalConfig = generalConfig;

	[HttpGet]
	public async Task<IActionResult> Get(string code, string state) {
		var stateObj = CloudCertAuthState.Deserialize(trustServicesManager.GetCustomState(state));
		var subscription = await subscriptionCache.GetAsync(stateObj.SubscriptionId);

		var escapedCode = Uri.EscapeDataString(code);
		var escapedState = Uri.EscapeDataString(state);

		// The session path is joined with '&', so it is expected to already hold a query string.
		// Escaping keeps reserved characters in code and state from breaking that query.
		var path = $"{Util.GetSignatureSessionUrlPath(stateObj.Language, subscription, stateObj.Token)}&code={escapedCode}&state={escapedState}";
		// Resolving against the configured site URI makes the redirect absolute instead of
		// relative to this callback's host.
		var redirectUri = new Uri(generalConfig.Value.GetSiteUri(), path);

		return Redirect(redirectUri.AbsoluteUri);
	}
}
