/*
 * Authenticates a request from an API key taken from the X-Api-Key header or, failing that, from
 * the parameter of the Authorization header. The key is passed to the injected validator, which
 * returns the owning application's id or null. On success it builds a principal under the "ApiKey"
 * scheme carrying the application id and, when the key parses as structured, the key's id. Any
 * exception is logged and turned into a failed result instead of propagating.
 */
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Melsano.Spa.Engine.Authentication;

public class ApiKeyAuthenticationHandler<
    TSubscription,
    TSubscriptionAccess,
    TEventTypes,
    TEntityTypes,
    TRoles,
    TRootRoles
> : AuthenticationHandler<AuthenticationSchemeOptions>
    where TSubscription : EngineSubscription, ISubscription
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new() {

    private IApiKeyValidator apiKeyValidator;

    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder,
        IApiKeyValidator apiKeyValidator)
        : base(options, loggerFactory, encoder) {
        this.apiKeyValidator = apiKeyValidator;
    }

    /// <summary>
    /// Entry point called by the ASP.NET Core authentication pipeline; the wrapper keeps exception
    /// details out of the failure message returned to the caller.
    /// </summary>
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync() {
        try {
            return await handleAuthenticateAsync();
        } catch (Exception ex) {
            Logger.LogError(EventIds.AuthenticationError, ex, "Error on ApiKey authentication");
            return AuthenticateResult.Fail("Internal server error");
        }
    }

    private async Task<AuthenticateResult> handleAuthenticateAsync() {
        // Retrieve the token in the X-Api-Key or Authorization header
        string? apiKey = null;
        // X-Api-Key takes precedence: if that header is present at all, even with an empty value,
        // Authorization is never consulted and the request fails below.
        if (Request.Headers.TryGetValue("X-Api-Key", out StringValues values)) {
            apiKey = values.FirstOrDefault();

        } else if (Request.Headers.TryGetValue("Authorization", out StringValues values2)
                && AuthenticationHeaderValue.TryParse(values2, out var headerValue)) {
            // Only the parameter part is kept and the scheme word is not checked, so "Bearer abc"
            // and "ApiKey abc" both yield "abc".
            apiKey = headerValue.Parameter;
        }

        if (string.IsNullOrEmpty(apiKey)) {
            return AuthenticateResult.Fail("No API key given");
        }

        // Validate the API key
        Guid? appId = await apiKeyValidator.ValidateAsync(apiKey);
        if (appId == null) {
            return AuthenticateResult.Fail("Invalid API key");
        }

        // Valid! Add claims for the application
        var identity = new ClaimsIdentity("ApiKey");
        identity.AddClaim(new Claim(Claims.AppId, appId.ToString()!));

        // Parsed a second time here because the validator only returns the application id, not the
        // decoded key.
        if (StructuredApiKey.TryParse(apiKey, out var decodedKey)) {
            identity.AddClaim(new Claim(Claims.ApplicationKeyId, decodedKey.Id.ToString()!));
        }

        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, "ApiKey");
        return AuthenticateResult.Success(ticket);
    }
}
