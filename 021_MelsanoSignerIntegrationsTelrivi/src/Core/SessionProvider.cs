/*
 * Creates session handles, and issues and checks short-lived access tokens bound to a session
 * code. A token is the code and a UTC expiry joined by '|' and passed through the data protector.
 * Validation unprotects the token, parses it and compares the expiry with the current time.
 * Session URIs are built from the configured server base URL, with the code and the configured API
 * key added as query parameters.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.Configuration;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core.Json;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Utilities;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Core
{
    public class SessionProvider
    {
        private readonly ITelrivikDataProtector dataProtector;
        private readonly IOptions<TelrivikLocalProxyConfiguration> config;

        private class AccessTokenData
        {
            public required string Code { get; set; }
            public DateTime Expiration { get; set; }
            public string Serialize()
            {
                // The round-trip "o" format with invariant culture keeps the UTC kind, which
                // Deserialize restores through RoundtripKind.
                return $"{Code}|{Expiration.ToString("o", CultureInfo.InvariantCulture)}";
            }
            public int SecondsUntilExpiration()
            {
                // The cast truncates toward zero: with a 300-second lifetime, a call made just
                // after creation returns 299 once any time has passed.
                return (int)(Expiration - DateTime.UtcNow).TotalSeconds;
            }

            public bool IsExpired => DateTime.UtcNow > Expiration;

            public static AccessTokenData? Deserialize(string tokenString)
            {
                try
                {
                    // A string without '|' splits into a single part, so parts[1] throws and the
                    // catch returns null; a timestamp that fails to parse ends the same way.
                    var parts = tokenString.Split('|');
                    if (string.IsNullOrEmpty(parts[0])
                        || string.IsNullOrEmpty(parts[1]))
                        return null;
                    return new AccessTokenData
                    {
                        Code = parts[0],
                        Expiration = DateTime.Parse(
                            parts[1],
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.RoundtripKind)
                    };
                }
                catch
                {
                    return null;
                }
            }
        }

        public SessionProvider(ITelrivikDataProtector dataProtector, IOptions<TelrivikLocalProxyConfiguration> config)
        {
            this.dataProtector = dataProtector;
            this.config = config;
        }
        public TelrivikSession GenerateSession(TelrivikSessionData sessionData)
        {
            // Assigns a new GUID only when the code is null and writes it back into the caller's
            // session data; an existing code, even an empty string, is kept.
            sessionData.Code ??= Guid.NewGuid().ToString();
            return BuildFromCode(sessionData.Code);
        }

        public TelrivikSession BuildFromCode(string code)
        {
            return new TelrivikSession(code, GetUri(code));
        }

        /// <summary>
        /// The expiry is the configured lifetime added to the current UTC time. The returned
        /// seconds are recomputed from that expiry, so they can be slightly below the configured
        /// value.
        /// </summary>
        public async Task<(string token, int expiresInSecs)> GetAccessTokenAsync(TelrivikSession session)
        {
            var tokenData = new AccessTokenData
            {
                Code = session.Code,
                Expiration = DateTime.UtcNow.AddSeconds(config.Value.AccessTokenExpirationSeconds)
            };
            var toProtectString = tokenData.Serialize();
            var token = await dataProtector.ProtectAsync(toProtectString);
            return (token, tokenData.SecondsUntilExpiration());
        }
        /// <summary>
        /// Returns false with no code when unprotection or parsing fails. For an expired but
        /// well-formed token it returns false together with the code.
        /// </summary>
        public async Task<(bool valid, string? code)> ValidateAccessTokenAsync(string token)
        {
            string toUnprotectString;
            try
            {
                toUnprotectString = await this.dataProtector.UnprotectAsync(token);
            }
            catch
            {
                return (false, null); // Invalid token format || an exception was thrown during unprotection
            }
            var tokenData = AccessTokenData.Deserialize(toUnprotectString);
            if (tokenData == default)
                return (false, null);
            return (!tokenData.IsExpired, tokenData.Code);
        }
        public Uri GetUri(string code)
        {
            // Both the base URL and the API key must be configured; if either is missing, every
            // URI build fails with this exception.
            if (String.IsNullOrEmpty(config.Value.TelrivikServerBaseUrl)
                || String.IsNullOrEmpty(config.Value.TelrivikServerApiKey))
                throw new InvalidOperationException("TELRIVIK server configuration is missing.");

            return new UriBuilder(config.Value.TelrivikServerBaseUrl)
                .AddQueryParameter(nameof(code), code)
                .AddQueryParameter("key", config.Value.TelrivikServerApiKey)
                .Uri;
        }
    }
}
