/*
 * Authenticates requests from the Authorization header for one token scheme that a subclass
 * chooses. HandleAuthenticateAsync wraps the synchronous handleAuthenticate. That method parses
 * the header, compares its scheme with SchemeName ignoring case, and passes the token to the
 * subclass's TryValidateToken. A missing or unparsable header, or one with a different scheme,
 * gives NoResult, so this scheme makes no decision; a rejected token fails with
 * InvalidTokenMessage. On success, the one claim the subclass returns is the whole identity in the
 * ticket.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Authentication
{
    public abstract class TokenAuthenticationHandlerBase(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, loggerFactory, encoder)
    {
        protected abstract string SchemeName { get; }
        protected abstract string InvalidTokenMessage { get; }

        /// <summary>
        /// Receives the header parameter after the scheme name; when it returns true, identityClaim
        /// must be set, because it becomes the identity's only claim.
        /// </summary>
        protected abstract bool TryValidateToken(string token, out Claim identityClaim);

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            try
            {
                return Task.FromResult(handleAuthenticate());
            }
            catch (Exception e)
            {
                // Any exception thrown while reading the header or inside the subclass's
                // validation is logged here and turned into a failed result instead of escaping
                // the handler.
                Logger.LogError(
                    EventIds.AuthenticationError,
                    e,
                    $"Error on {SchemeName} authentication");

                // The failure message is generic, so exception details appear only in the log.
                return Task.FromResult(AuthenticateResult.Fail("Internal server error"));
            }
        }

        private AuthenticateResult handleAuthenticate()
        {
            // Skip if no authorization header
            if (!Request.Headers.TryGetValue("Authorization", out var authorization))
                return AuthenticateResult.NoResult();

            // Skip if header is not in expected format
            if (!AuthenticationHeaderValue.TryParse(authorization, out var authHeader))
                return AuthenticateResult.NoResult();

            // Skip if scheme/prefix is not expected one
            if (!authHeader.Scheme.Equals(SchemeName, StringComparison.OrdinalIgnoreCase))
                return AuthenticateResult.NoResult();

            // Skip if token is invalid
            if (!TryValidateToken(authHeader.Parameter!, out var identityClaim))
                return AuthenticateResult.Fail(InvalidTokenMessage);

            // Create basic identity containing the identifier claim
            var identity = new ClaimsIdentity(
                authenticationType: SchemeName,
                claims: [identityClaim]);

            var principal = new ClaimsPrincipal([identity]);
            // The ticket is tagged with SchemeName, the same value used as the identity's
            // authentication type.
            var scheme = new AuthenticationTicket(principal, SchemeName);

            return AuthenticateResult.Success(scheme);
        }
    }
}
