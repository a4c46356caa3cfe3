/*
 * Checks the Firebase App Check token sent in the X-Firebase-AppCheck request header. When App
 * Check is disabled in configuration it returns null and does not read the request. Otherwise it
 * fetches the JSON Web Key Set from the configured endpoint and checks the token's signature
 * against those keys. It then checks the header algorithm and type, the issuer, expiry, audience
 * and subject against the configured project number. Each failed check throws an API exception
 * with its own error code, and on success the parsed token is returned.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Melsano.Psc.Site.Business
{
    public class AppCheckService
    {
        private readonly ILogger<AppCheckService> logger;
        private readonly HttpClient httpClient;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<FirebaseConfig> firebaseConfig;

        public AppCheckService(
            ILogger<AppCheckService> logger,
            HttpClient httpClient,
            IOptions<FirebaseConfig> firebaseConfig,
            ExceptionBuilder exception
        )
        {
            this.logger = logger;
            this.httpClient = httpClient;
            this.exception = exception;
            this.firebaseConfig = firebaseConfig;
        }

        public async Task<JwtSecurityToken> EnsureValidAppCheckTokenAsync(HttpRequest request)
        {
            if (!firebaseConfig.Value.IsAppCheckEnabled())
                return null;

            if (!request.Headers.ContainsKey("X-Firebase-AppCheck"))
                throw exception.Api(ErrorCodes.InvalidAppCheckProtocol);

            var token = request.Headers["X-Firebase-AppCheck"];

            // The relative part starts with a slash, so any path already on the configured
            // endpoint URI is replaced, not extended.
            var jwksUri = new Uri(firebaseConfig.Value.AppCheckEndpointUri, "/v1beta/jwks");
            // The key set is downloaded again on every call.
            var response = await httpClient.GetAsync(jwksUri);
            var jwks = await response.Content.ReadAsAsync<JsonWebKeySet>();

            var jwtHandler = new JwtSecurityTokenHandler();
            SecurityToken validatedToken;
            try
            {
                // Issuer and audience checks are turned off here because both are compared by hand
                // below against project-specific values. A zero ClockSkew gives the handler's own
                // lifetime check no tolerance. Any exception, such as a bad signature or a
                // malformed token, is logged and reported as InvalidAppCheckToken.
                jwtHandler.ValidateToken(
                    token,
                    new TokenValidationParameters()
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKeys = jwks.Keys,
                        ValidateIssuer = false,
                        ValidateAudience = false,
                        ClockSkew = TimeSpan.Zero
                    },
                    out validatedToken
                );
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "AppCheck token failed validation");
                throw exception.Api(ErrorCodes.InvalidAppCheckToken);
            }

            // The cast relies on JwtSecurityTokenHandler producing a JwtSecurityToken as the
            // validated token.
            var appCheckToken = (JwtSecurityToken)validatedToken;
            if (appCheckToken.Header.Alg != "RS256")
                throw exception.Api(ErrorCodes.InvalidAppCheckHeaderAlgorithm);

            if (appCheckToken.Header.Typ != "JWT")
                throw exception.Api(ErrorCodes.InvalidAppCheckHeaderType);

            // The expected issuer is the endpoint URI with its path replaced by the project
            // number. With project number 123 this is the endpoint host followed by "/123",
            // compared as an absolute URI string.
            if (appCheckToken.Payload.Iss != new Uri(
                firebaseConfig.Value.AppCheckEndpointUri,
                $"/{firebaseConfig.Value.ProjectNumber}"
            ).AbsoluteUri)
                throw exception.Api(ErrorCodes.InvalidAppCheckPayloadIssuer);

            // A token without exp gives 0, which maps to the Unix epoch and so always fails the
            // expiry check.
            var expirationDate = DateTimeOffset.FromUnixTimeSeconds(appCheckToken.Payload.Exp.GetValueOrDefault());
            if (expirationDate < DateTimeOffset.Now)
                throw exception.Api(ErrorCodes.ExpiredAppCheckToken);

            // Aud is a list of audiences, and one entry must equal "projects/" followed by the
            // project number.
            if (!appCheckToken.Payload.Aud.Contains($"projects/{firebaseConfig.Value.ProjectNumber}"))
                throw exception.Api(ErrorCodes.InvalidAppCheckPayloadAudience);

            // The subject is split on colons, and the second segment must equal the project
            // number.
            string[] subject = appCheckToken.Payload.Sub.Split(':');
            if (subject[1] != firebaseConfig.Value.ProjectNumber)
                throw exception.Api(ErrorCodes.InvalidAppCheckPayloadSubject);

            return appCheckToken;
        }
    }
}
