/*
 * Authenticates requests that carry an "Authorization: AppToken <token>" header. The token goes to
 * an IAppTokenProvider, and on success the handler issues a ticket whose single identity holds the
 * returned application id as an AppId claim. A missing header or a different scheme gives
 * NoResult, so other schemes can still run. A rejected token gives Fail.
 */
using System;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Authentication;

public class AppTokenAuthenticationHandler<TSubscription, TEventTypes, TEntityTypes, TRoles> : AuthenticationHandler<AuthenticationSchemeOptions>
    where TSubscription : Entities.EngineSubscription, Entities.ISubscription
{
    private readonly IAppTokenProvider appTokenProvider;

    public AppTokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory loggerFactory, UrlEncoder encoder, IAppTokenProvider appTokenProvider) : base(options, loggerFactory, encoder)
    {
        this.appTokenProvider = appTokenProvider;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        try
        {
            // Any exception thrown during validation is logged and turned into a generic failure,
            // so the client sees only "Internal server error".
            return await this.handleAuthenticateAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(EventIds.AuthenticationError, ex, "Error on AppToken authentication");
            return AuthenticateResult.Fail("Internal server error");

        }
    }
    private Task<AuthenticateResult> handleAuthenticateAsync()
    {
        if (!Request.Headers.ContainsKey("Authorization"))
        {
            // NoResult, unlike Fail, lets other authentication schemes still handle the request.
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        // Get authorization key
        if (!AuthenticationHeaderValue.TryParse(Request.Headers["Authorization"], out var authHeaderValue))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        // The scheme name is compared case-insensitively, so "apptoken" also matches. Any other
        // scheme, such as Bearer, is left to other handlers.
        if (!string.Equals(authHeaderValue.Scheme, "AppToken", StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        // Parameter is null when the header holds only the scheme word, and that null is still
        // passed to Validate.
        var apptoken = authHeaderValue.Parameter;


        // Validate apptoken
        // ---------------------------------------
        var appid = this.appTokenProvider.Validate(apptoken);
        if (appid == null)
        {
            return Task.FromResult(AuthenticateResult.Fail("Invalid application token"));
        }

        // Create claims principal
        var appIdentity = new System.Security.Claims.ClaimsIdentity("AppToken");
        appIdentity.AddClaim(new System.Security.Claims.Claim(Claims.AppId, appid.Value.ToString()));

        var principal = new System.Security.Claims.ClaimsPrincipal(
            new[] { appIdentity }
        );

        var ticket = new AuthenticationTicket(principal, "AppToken");
        return Task.FromResult(AuthenticateResult.Success(ticket));
    }
}
