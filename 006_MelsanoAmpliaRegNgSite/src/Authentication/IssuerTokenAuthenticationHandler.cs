/*
 * Authenticates requests whose Authorization header starts with "Issuer " by validating the token
 * through ApiSessionProvider. On success, it signs the caller in with a single order claim holding
 * the session's order id. The extension registers the handler under that scheme name. The handler
 * returns NoResult for any other header, leaving it to other schemes, and fails only when an
 * issuer token is present but invalid.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Authentication;

/// <summary>
/// The issuer (applicant) token scheme: "Authorization: Issuer {token}" carrying an issuer session
/// (ApiSessionProvider.CreateIssuerSession) signs the request in with the order claim the
/// HasIssuerSession policy requires.
/// </summary>
public static class IssuerTokenAuthenticationExtensions
{
    public const string Scheme = "Issuer";

    public static AuthenticationBuilder AddIssuerToken(this AuthenticationBuilder builder, Action<AuthenticationSchemeOptions> configureOptions)
        => builder.AddScheme<AuthenticationSchemeOptions, IssuerTokenAuthenticationHandler>(Scheme, configureOptions);
}

public class IssuerTokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly ApiSessionProvider apiSessionProvider;

    public IssuerTokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ApiSessionProvider apiSessionProvider)
        : base(options, logger, encoder)
    {
        this.apiSessionProvider = apiSessionProvider;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.ToString();
        var prefix = IssuerTokenAuthenticationExtensions.Scheme + " ";
        // The prefix match ignores case, so "issuer abc" is accepted too. A missing header reads
        // as an empty string and ends in NoResult.
        if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        // The token is the text after the prefix with surrounding whitespace trimmed, so "Issuer
        // abc " validates "abc".
        if (!apiSessionProvider.TryValidateAndGetIssuerSession(header.Substring(prefix.Length).Trim(), out var session))
        {
            return Task.FromResult(AuthenticateResult.Fail("Invalid issuer token"));
        }
        // Scheme here is the handler's own registered scheme, and its name becomes the identity's
        // authentication type.
        var identity = new ClaimsIdentity(new[] { new Claim(AppClaimTypes.Order, session.OrderId.ToString()) }, Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
