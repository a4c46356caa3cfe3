/*
 * Registers and implements the RootToken authentication scheme. AddRootToken adds
 * RootTokenAuthenticationHandler under the scheme name. On each request the handler reads the
 * Authorization header and returns NoResult unless the header parses and names the RootToken
 * scheme. It then asks IRootAuthenticationService to check the token parameter. A valid token
 * yields a principal whose agent-id claim is the engine's root agent id, and any exception is
 * logged and turned into a failure.
 */
using System.Net.Http.Headers;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Melsano.Spa.Engine.Authentication;

public static class RootTokenAuthenticationConstants
{
    public const string Scheme = "RootToken";
}

public static class RootTokenAuthenticationExtensions
{
    /// <summary>
    /// The four type arguments only close the handler type; neither this method nor the handler
    /// body reads them.
    /// </summary>
    public static AuthenticationBuilder AddRootToken<TSubscription, TEventTypes, TEntityTypes, TRoles>(
        this AuthenticationBuilder authBuilder,
        Action<AuthenticationSchemeOptions>? configureOptions = null)
        where TSubscription : EngineSubscription, ISubscription
    {
        // Substitutes a no-op when no options callback is supplied.
        configureOptions ??= (options => { });

        authBuilder.AddScheme<AuthenticationSchemeOptions, RootTokenAuthenticationHandler<TSubscription, TEventTypes, TEntityTypes, TRoles>>(
            RootTokenAuthenticationConstants.Scheme, configureOptions);

        return authBuilder;
    }
}

public class RootTokenAuthenticationHandler<TSubscription, TEventTypes, TEntityTypes, TRoles> : AuthenticationHandler<AuthenticationSchemeOptions>
    where TSubscription : EngineSubscription, ISubscription
{
    private readonly IRootAuthenticationService rootAuthenticationService;

    public RootTokenAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder,
        IRootAuthenticationService rootAuthenticationService
    ) : base(options, loggerFactory, encoder)
    {
        this.rootAuthenticationService = rootAuthenticationService;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // Any exception raised while authenticating is logged with its details, but the Fail
        // message returned carries only a generic text.
        try
        {
            return await handleAuthenticateAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(EventIds.AuthenticationError, ex, $"Error on RootToken authentication");
            return AuthenticateResult.Fail("Internal server error");
        }
    }

    private Task<AuthenticateResult> handleAuthenticateAsync()
    {
        // NoResult rather than Fail leaves the request unclaimed by this scheme, so requests meant
        // for other schemes are not rejected here.
        if (!Request.Headers.ContainsKey("Authorization"))
        {
            // this is not a RootToken authentication request
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        if (!AuthenticationHeaderValue.TryParse(Request.Headers["Authorization"], out AuthenticationHeaderValue? header))
        {
            // invalid authorization header
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        // The scheme match ignores case, so both "RootToken abc" and "roottoken abc" go on to
        // token validation.
        if (!header.Scheme.Equals(RootTokenAuthenticationConstants.Scheme, StringComparison.OrdinalIgnoreCase))
        {
            // this is not a RootToken authentication request (wrong header type)
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        // Parameter is the text after the scheme and is null when the header holds only the scheme
        // word; it is handed to validation as is.
        var rootToken = header.Parameter;
        if (!rootAuthenticationService.ValidateToken(rootToken))
        {
            return Task.FromResult(AuthenticateResult.Fail("Invalid root token"));
        }

        // The identity's authentication type is the scheme name, and its sole claim is the root
        // agent id as a string.
        var ci = new ClaimsIdentity(RootTokenAuthenticationConstants.Scheme);
        ci.AddClaim(new Claim(Claims.AgentId, EngineConstants.RootAgentId.ToString()));
        return Task.FromResult(AuthenticateResult.Success(
            new AuthenticationTicket(
                new ClaimsPrincipal(ci),
                RootTokenAuthenticationConstants.Scheme)));
    }
}
