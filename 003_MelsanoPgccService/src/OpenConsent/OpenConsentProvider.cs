using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService.OpenConsent
{
    /// <summary>Provider that integrates with OpenConsent API</summary>
    internal sealed class OpenConsentProvider : IPgccServiceProvider
    {
        /// <summary>OpenConsent provider type name</summary>
        public const string ProviderType = "OpenConsent";

        /// <summary>Route to authenticate on OpenConsent API over HTTP/HTTPS</summary>
        private const string AuthRoute = "identity/api/integration/auth";

        /// <summary>Route to generate hashes on OpenConsent API over HTTP/HTTPS (synchronous)</summary>
        private const string GenerateHashSyncRoute = "external-integration/api/integration/hash/gerar/sync";

        /// <summary>Route to register consent on OpenConsent API over HTTP/HTTPS (synchronous)</summary>
        private const string RegisterActiveConsentSyncRoute = "external-integration/api/integration/consentimentos/ativo/sync";

        /// <summary>Route to get a consent on OpenConsent API over HTTP/HTTPS</summary>
        private const string GetConsentRoute = "external-integration/api/integration/consentimentos/busca";

        /// <summary>MIME type of JSON content</summary>
        private const string JsonMimeType = "application/json";

        /// <summary>OpenConsent event that informs that an active consent was created</summary>
        private const string ConsentCreatedEvent = "consentimento.ativo.criado";

        /// <summary>OpenConsent event that informs that hash was generated</summary>
        private const string HashGeneratedEvent = "hash.gerado";

        /// <summary>OpenConsent event that informs that an error happened</summary>
        /// <remarks>Common for all the responses of OpenConsent API</remarks>
        private const string ErrorEvent = "error";

        /// <summary>OpenConsent status of a consent granted, required to confirm that the register was really successful</summary>
        private const string ActiveStatus = "ATIVO";

        /// <summary>São Paulo (Brasilia) time zone, UTC-3 - OpenConsent documentation specifies that dates and times are -03:00</summary>
        private static readonly TimeSpan BrasiliaOffset = TimeSpan.FromHours(-3);

        /// <summary>Maximum lifetime of an OpenConsent access token / 3600 seconds - used when the provider doesn't return the token expiration time</summary>
        private static readonly TimeSpan MaxTokenLifetime = TimeSpan.FromHours(1);

        /// <summary>Time to renew the access token before the provider invalidates it</summary>
        private static readonly TimeSpan TokenRefreshMargin = TimeSpan.FromMinutes(1);

        private readonly OpenConsentOptions options;
        private readonly HttpClient httpClient;
        private readonly OpenConsentTokenCache tokenCache;

        /// <summary>Cached access token key (unique per credentials, per endpoint)</summary>
        private readonly string tokenCacheKey;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="options">Provider's options</param>
        /// <param name="httpClient">HTTP client</param>
        /// <param name="tokenCache">Access token cache</param>
        public OpenConsentProvider(OpenConsentOptions options, HttpClient httpClient, OpenConsentTokenCache tokenCache)
        {
            this.options = options;
            this.httpClient = httpClient;
            this.tokenCache = tokenCache;
            // The key is built once, so changing the options object after construction does not
            // move this provider to another cache entry. Providers with the same endpoint, CNPJ
            // and secret share one token.
            this.tokenCacheKey = getTokenCacheKey(options);
        }

        /// <inheritdoc />
        public string Type => ProviderType;

        /// <inheritdoc />
        public void Dispose() => httpClient.Dispose();

        /// <inheritdoc />
        public async Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default)
        {
            // Options are checked on every call, not in the constructor. A provider with missing
            // credentials can still be created, and each operation then fails with FormatException
            // before any HTTP request.
            validateOptions();

            // Validation
            if (string.IsNullOrWhiteSpace(request.UseCaseId))
            {
                throw new FormatException("The UseCaseId field is required");
            }
            // AnuenteCnpj is only required for Indirect. For Direct it is still sent when given,
            // and null is passed through as null.
            if (request.UserType == UserTypes.Indirect && string.IsNullOrWhiteSpace(request.AnuenteCnpj))
            {
                throw new FormatException("The AnuenteCnpj field is required when UserType is Indirect");
            }

            // Set external reference if not informed
            if (string.IsNullOrEmpty(request.ExternalReferenceId))
            {
                // The generated reference is written back into the caller's request object, so the
                // caller can read it after the call, including after a failure, to match it with
                // error messages.
                request.ExternalReferenceId = Guid.NewGuid().ToString();
            }

            // Dto
            var body = new CreateHashRequestDto
            {
                UseCaseId = request.UseCaseId.Trim(),
                Cpf = PgccServiceUtil.RemovePunctuationOrNull(request.Cpf),
                AnuenteCnpj = PgccServiceUtil.RemovePunctuationOrNull(request.AnuenteCnpj),
                ExternalReferenceId = request.ExternalReferenceId
            };

            // This call may send the request twice: once more after a 401, with a renewed token.
            var (status, rawResponse) = await sendAuthenticatedAsync(GenerateHashSyncRoute, body, cancellationToken).ConfigureAwait(false);

            // The hash is only valid when the API confirms generation with the generation event - any other outcome is an error
            var data = readSyncEvent<HashGeneratedDataDto>(status, rawResponse, "getting hash", body.ExternalReferenceId, HashGeneratedEvent);
            // Data is null when the envelope has no data, so both the null and the blank fields
            // lead to the same format error.
            if (string.IsNullOrWhiteSpace(data?.HashId) || string.IsNullOrWhiteSpace(data.Hash))
            {
                throw new PgccServiceProviderException($"Error getting hash - response does not have expected format (HTTP {(int)status}, externalReferenceId '{body.ExternalReferenceId}')");
            }

            return new GetHashResult(data.HashId, data.Hash)
            {
                ExpiresAt = data.ExpiresAt,
            };
        }

        /// <inheritdoc />
        public async Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default)
        {
            validateOptions();

            // Validation
            if (string.IsNullOrWhiteSpace(request.Cpf))
            {
                throw new FormatException("The Cpf field is required");
            }
            if (string.IsNullOrWhiteSpace(request.UseCaseId))
            {
                throw new FormatException("The UseCaseId field is required");
            }
            if (string.IsNullOrWhiteSpace(request.CollectionMethod))
            {
                throw new FormatException("The CollectionMethod field is required");
            }
            // All three dates must have values because the DTO takes them through .Value.
            if (!request.RequestedAt.HasValue || !request.AnsweredAt.HasValue || !request.ExpiresAt.HasValue)
            {
                throw new FormatException("The RequestedAt, AnsweredAt and ExpiresAt fields are required");
            }

            // Set external reference if not informed
            if (string.IsNullOrEmpty(request.ExternalReferenceId))
            {
                // As in GetHashAsync, the reference is written back into the caller's request.
                request.ExternalReferenceId = Guid.NewGuid().ToString();
            }

            // Dto
            var body = new CreateActiveConsentRequestDto
            {
                Cpf = PgccServiceUtil.RemovePunctuation(request.Cpf.Trim()),
                UseCaseId = request.UseCaseId.Trim(),
                AnuenteCnpj = PgccServiceUtil.RemovePunctuationOrNull(request.AnuenteCnpj),
                RequestedAt = request.RequestedAt.Value,
                AnsweredAt = request.AnsweredAt.Value,
                ExpiresAt = request.ExpiresAt.Value,
                CollectionMethod = request.CollectionMethod,
                ExternalReferenceId = request.ExternalReferenceId
            };

            var (status, rawResponse) = await sendAuthenticatedAsync(RegisterActiveConsentSyncRoute, body, cancellationToken).ConfigureAwait(false);

            // The consent is only confirmed when registration is ensured (created event with "ATIVO" status) - any other outcome is an error
            var data = readSyncEvent<ConsentCreatedDataDto>(status, rawResponse, "registering consent", body.ExternalReferenceId, ConsentCreatedEvent);
            // The status is trimmed and compared case-insensitively, so " ativo " is accepted. Any
            // other status, such as a processing one, is treated as a failure.
            if (string.IsNullOrWhiteSpace(data?.ConsentId) || !string.Equals(data.Status?.Trim(), ActiveStatus, StringComparison.OrdinalIgnoreCase))
            {
                // The API already answered 2xx with the created event, so the consent may exist.
                // The caller should read the status before registering again.
                throw new PgccServiceProviderException($"Error registering consent - response does not have expected format (HTTP {(int)status}, externalReferenceId '{body.ExternalReferenceId}')", outcomeUnknown: true);
            }

            return new RegisterConsentResult(data.ConsentId);
        }

        /// <inheritdoc />
        public async Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default)
        {
            validateOptions();

            // Validation
            if (string.IsNullOrWhiteSpace(request.Cpf))
            {
                throw new FormatException("The Cpf field is required");
            }
            if (string.IsNullOrWhiteSpace(request.UseCaseId))
            {
                throw new FormatException("The UseCaseId field is required");
            }

            // Dto
            var body = new GetConsentRequestDto
            {
                Cpf = PgccServiceUtil.RemovePunctuation(request.Cpf.Trim()),
                UseCaseId = request.UseCaseId.Trim(),
                AnuenteCnpj = PgccServiceUtil.RemovePunctuationOrNull(request.AnuenteCnpj)
            };

            var (status, rawResponse) = await sendAuthenticatedAsync(GetConsentRoute, body, cancellationToken).ConfigureAwait(false);

            // No outcome-unknown flag is set here, because this operation only reads.
            if (!isSuccess(status))
            {
                throw new PgccServiceProviderException($"Error getting consent status (HTTP {(int)status}): {PgccServiceUtil.GetApiErrorMessage(rawResponse)}");
            }

            var response = deserialize<GetConsentResponseDto>(rawResponse, status, "Error getting consent status")
                ?? throw new PgccServiceProviderException($"Error getting consent status - response does not have expected format (HTTP {(int)status})");

            // An error event can arrive with a 2xx status, so the event is checked after the HTTP
            // status.
            if (response.Event == ErrorEvent)
            {
                throw new PgccServiceProviderException($"Error getting consent status (HTTP {(int)status}): {PgccServiceUtil.MaskDocuments(response.Data?.Message)}");
            }
            // A successful read has no event name. Any non-empty event other than "error" is
            // rejected.
            if (!string.IsNullOrEmpty(response.Event))
            {
                throw new PgccServiceProviderException($"Error getting consent status - unexpected event '{PgccServiceUtil.MaskDocuments(response.Event)}' (HTTP {(int)status})");
            }

            // The consent status is only confirmed when it belongs to the requested use case (the consent status endpoint only accepts the CPF)
            if (!string.Equals(response.UseCaseId?.Trim(), body.UseCaseId, StringComparison.OrdinalIgnoreCase))
            {
                // A consent for another use case of the same CPF is rejected rather than reported
                // under the requested one.
                throw new PgccServiceProviderException($"Error getting consent status - response does not have expected format (HTTP {(int)status})");
            }

            // RequestedAt stays null when the response has no date value.
            return new GetConsentStatusResult(parseConsentStatus(response.Status))
            {
                RequestedAt = toDateTimeOffset(response.RequestedAt),
            };
        }

        /// <summary>Reads an event response (synchronous) and handles the common outcomes: successful response, error event or unexpected event</summary>
        /// <typeparam name="TData">Type of the event data</typeparam>
        /// <param name="status">HTTP status code</param>
        /// <param name="rawResponse">HTTP response body</param>
        /// <param name="action">Action being done, for error messages (e.g. "getting hash")</param>
        /// <param name="externalReferenceId">Operation reference identifier, for error messages</param>
        /// <param name="expectedEvent">Expected event name</param>
        /// <returns>Event data</returns>
        private static TData readSyncEvent<TData>(HttpStatusCode status, string rawResponse, string action, string externalReferenceId, string expectedEvent) where TData : EventDataDto
        {
            // 5xx and 408 are flagged as outcome unknown because the API may have processed the
            // request. Other non-2xx statuses are reported as plain failures.
            if (!isSuccess(status))
            {
                throw new PgccServiceProviderException($"Error {action} (HTTP {(int)status}, externalReferenceId '{externalReferenceId}'): {PgccServiceUtil.GetApiErrorMessage(rawResponse)}", outcomeUnknown: (int)status >= 500 || status == HttpStatusCode.RequestTimeout);
            }

            // The body came with a 2xx status, so an unreadable body leaves the outcome unknown.
            var envelope = deserialize<SyncEventDto<TData>>(rawResponse, status, $"Error {action} (externalReferenceId '{externalReferenceId}')", outcomeUnknown: true);
            // A null envelope, from an empty body, skips this branch and is rejected at the next
            // check, because its event is null.
            if (envelope?.Event == ErrorEvent)
            {
                throw new PgccServiceProviderException($"Error {action}: {PgccServiceUtil.MaskDocuments(envelope.Data?.Message)} (externalReferenceId '{externalReferenceId}')");
            }
            // A 2xx answer with a different event may still mean the operation was done, so it is
            // flagged as outcome unknown.
            if (envelope?.Event != expectedEvent)
            {
                throw new PgccServiceProviderException($"Error {action} - unexpected event '{PgccServiceUtil.MaskDocuments(envelope?.Event)}' (HTTP {(int)status}, externalReferenceId '{externalReferenceId}')", outcomeUnknown: true);
            }

            // The data can be null here, and each caller checks its required fields.
            return envelope.Data;
        }

        /// <summary>Converts the consent status name sent by OpenConsent into the common representation</summary>
        /// <param name="status">Status name sent by OpenConsent (case-insensitive)</param>
        /// <returns>Consent status reading</returns>
        /// <exception cref="PgccServiceProviderException">Thrown when the consent status is not recognized</exception>
        private static ConsentStatus parseConsentStatus(string status)
        {
            // Null, empty and whitespace-only statuses all map to None after the trim. " revogado
            // " maps to Revoked.
            switch (status?.Trim().ToUpperInvariant())
            {
                case null:
                case "": return ConsentStatus.None;
                case "PENDENTE": return ConsentStatus.Pending;
                // ActiveStatus is uppercase, so it matches the ToUpperInvariant value.
                case ActiveStatus: return ConsentStatus.Active;
                case "REVOGADO": return ConsentStatus.Revoked;
                case "NEGADO": return ConsentStatus.Denied;
                case "EXPIRADO": return ConsentStatus.Expired;
            }

            // An unrecognized status throws instead of falling back to a default, so an unknown
            // status is never read as a known one.
            throw new PgccServiceProviderException($"Unexpected consent status '{PgccServiceUtil.MaskDocuments(status)}'");
        }

        /// <summary>Converts a JSON value into a <see cref="DateTimeOffset"/> (formats with milliseconds are not supported by .NET Framework, so the value is taken on Json.NET primitive conversion)</summary>
        /// <param name="value">JSON value</param>
        /// <returns>Date and time, with São Paulo (Brasilia) time zone offset when the value has no offset/unspecified value</returns>
        private static DateTimeOffset? toDateTimeOffset(JToken value)
        {
            // Only tokens that Json.NET already typed as dates are converted. Strings, numbers and
            // JSON null give null.
            if (value == null || value.Type != JTokenType.Date)
            {
                return null;
            }

            var dateTime = value.Value<DateTime>();

            try
            {
                // A value without an offset is taken as -03:00, so 10:00 becomes 10:00-03:00
                // (13:00 UTC). Local and UTC kinds keep their own offset.
                return dateTime.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(dateTime, BrasiliaOffset) : new DateTimeOffset(dateTime);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Applying the offset can push the UTC instant outside the DateTimeOffset range,
                // for example DateTime.MaxValue at -03:00. That value is returned as null instead
                // of failing the whole read.
                return null;
            }
        }

        /* Requests methods */

        /// <summary>Sends an authenticated POST request to an OpenConsent API route, renewing the access token once if the request is rejected with "Invalid or expired token" (401)</summary>
        /// <param name="route">Route</param>
        /// <param name="body">Information to be sent on body, serialized (can't be null)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Response status code and raw body</returns>
        private async Task<(HttpStatusCode Status, string RawResponse)> sendAuthenticatedAsync(string route, object body, CancellationToken cancellationToken)
        {
            var accessToken = await getAccessTokenAsync(cancellationToken).ConfigureAwait(false);

            // The first attempt goes through the wrapper, so transport failures are flagged as
            // outcome unknown.
            var (status, rawResponse) = await sendMarkingUnknownOutcomeAsync(route, body, accessToken, cancellationToken).ConfigureAwait(false);

            // "Invalid or expired token" - renew the token and retry the request once
            if (status == HttpStatusCode.Unauthorized)
            {
                // The rejected token is passed along, so a token that another request already
                // renewed is not thrown away.
                tokenCache.Invalidate(tokenCacheKey, accessToken);
                // Only one retry is made. A second 401 is returned to the caller, who reports it
                // as a failed status.
                accessToken = await getAccessTokenAsync(cancellationToken).ConfigureAwait(false);
                (status, rawResponse) = await sendMarkingUnknownOutcomeAsync(route, body, accessToken, cancellationToken).ConfigureAwait(false);
            }

            return (status, rawResponse);
        }

        /// <summary>Sends a request, marking provider failures as "outcome unknown" because the request may have been processed when the outcome is unknown (timeout/connection failure)</summary>
        /// <param name="route">Route</param>
        /// <param name="body">Information to be sent on body, serialized (can't be null)</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Response status code and raw body</returns>
        private async Task<(HttpStatusCode Status, string RawResponse)> sendMarkingUnknownOutcomeAsync(string route, object body, string accessToken, CancellationToken cancellationToken)
        {
            // MarkOutcomeUnknown runs while the exception is being filtered. Whatever it returns,
            // the same exception keeps propagating with its original stack.
            try
            {
                return await sendAsync(route, body, accessToken, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (PgccServiceUtil.MarkOutcomeUnknown(ex))
            {
                throw;
            }
        }

        /// <summary>Returns a valid access token, authenticating (or waiting for the concurrent authentication) when needed</summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Access token</returns>
        private Task<string> getAccessTokenAsync(CancellationToken cancellationToken)
        {
            // loginAsync runs only inside the cache lock, so at most one authentication per key is
            // in flight.
            return tokenCache.GetTokenAsync(tokenCacheKey, loginAsync, cancellationToken);
        }

        /// <summary>Authenticates on OpenConsent API and returns the access token and its lifetime</summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Access token</returns>
        private async Task<OpenConsentAccessToken> loginAsync(CancellationToken cancellationToken)
        {
            // Cnpj is non-blank here because every public operation calls validateOptions before a
            // token is requested.
            var body = new AuthRequestDto
            {
                Cnpj = PgccServiceUtil.RemovePunctuation(options.Cnpj.Trim()),
                Secret = options.Secret,
            };

            // The login request carries no token and does not go through the outcome-unknown
            // wrapper. It is never retried on 401.
            var (status, rawResponse) = await sendAsync(AuthRoute, body, accessToken: null, cancellationToken).ConfigureAwait(false);

            if (!isSuccess(status))
            {
                throw new PgccServiceProviderException($"Error authenticating on OpenConsent (HTTP {(int)status}): {PgccServiceUtil.GetApiErrorMessage(rawResponse)}");
            }

            var response = deserialize<AuthResponseDto>(rawResponse, status, "Error authenticating on OpenConsent");

            if (string.IsNullOrEmpty(response?.AccessToken))
            {
                throw new PgccServiceProviderException($"Error authenticating on OpenConsent - response does not contain an access token (HTTP {(int)status})");
            }

            // ExpiresIn is 0 when the response does not include it, and getTokenLifetime then uses
            // the maximum lifetime.
            return new OpenConsentAccessToken(response.AccessToken, getTokenLifetime(response.ExpiresIn));
        }

        /// <summary>Calculates access token cache lifetime from <c>expires_in</c>, renewing it before the provider invalidates it</summary>
        /// <param name="expiresInSeconds">Token lifetime in seconds (<c>expires_in</c>), 0 when the provider doesn't inform it</param>
        /// <returns>Cache lifetime</returns>
        private static TimeSpan getTokenLifetime(long expiresInSeconds)
        {
            // Lifetimes near the provider limit are ignored, as the token could expire before the renewal margin end
            var lifetime = expiresInSeconds > 0 && expiresInSeconds < MaxTokenLifetime.TotalSeconds ? TimeSpan.FromSeconds(expiresInSeconds) : MaxTokenLifetime;

            // With expires_in 1800 the lifetime is 30 - 1 = 29 min. With 0 or 3600 or more it is
            // 60 - 1 = 59 min.
            lifetime -= TokenRefreshMargin;

            // If expires_in is shorter than the margin (30 s - 60 s), the lifetime is zero. The
            // token is then used by one call only, and the next call authenticates again.
            return lifetime <= TimeSpan.Zero ? TimeSpan.Zero : lifetime;
        }

        /// <summary>Sends a HTTP POST request to an OpenConsent API route</summary>
        /// <param name="route">Route</param>
        /// <param name="body">Information to be sent on body, serialized (can't be null)</param>
        /// <param name="accessToken">Access token - null on authentication request</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Response status code and raw body</returns>
        private async Task<(HttpStatusCode Status, string RawResponse)> sendAsync(string route, object body, string accessToken, CancellationToken cancellationToken)
        {
            // Disposing the request also disposes its JSON content.
            using var requestMessage = options.CreateRequest(HttpMethod.Post, route).WithJsonContent(body);
            requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMimeType));

            if (accessToken != null)
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            using var httpResponse = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
            // The body is read for any status, so error responses can be reported with the API
            // message.
            var rawResponse = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (httpResponse.StatusCode, rawResponse);
        }

        /// <summary>Deserializes a HTTP response body into an OpenConsent response type, throwing a friendly exception when the body is not valid JSON (e.g. an HTML error page returned by an intermediate proxy)</summary>
        /// <typeparam name="T">Response type</typeparam>
        /// <param name="rawResponse">HTTP response body</param>
        /// <param name="status">HTTP status code</param>
        /// <param name="errorPrefix">Error message prefix</param>
        /// <param name="outcomeUnknown">True when the request may have been processed when the outcome is unknown</param>
        /// <returns>Deserialized object</returns>
        private static T deserialize<T>(string rawResponse, HttpStatusCode status, string errorPrefix, bool outcomeUnknown = false)
        {
            try
            {
                // Only JsonException is turned into a provider error. Other exceptions propagate
                // unchanged.
                return PgccServiceUtil.DeserializeJson<T>(rawResponse);
            }
            catch (JsonException ex)
            {
                throw new PgccServiceProviderException($"{errorPrefix} - response is not valid JSON (HTTP {(int)status}, {ex.GetType().Name})", outcomeUnknown: outcomeUnknown);
            }
        }

        /// <summary>Checks if a HTTP status code is a successful response</summary>
        /// <param name="status">HTTP status code</param>
        /// <returns>True when the status code is successful</returns>
        private static bool isSuccess(HttpStatusCode status) => (int)status >= 200 && (int)status <= 299;

        /// <summary>Validates provider options</summary>
        private void validateOptions()
        {
            // The endpoint is checked before the credentials, so a bad endpoint is reported first.
            options.ValidateEndpoint();

            // Validation
            if (string.IsNullOrWhiteSpace(options.Cnpj))
            {
                throw new FormatException("The Cnpj field is required");
            }
            if (string.IsNullOrWhiteSpace(options.Secret))
            {
                throw new FormatException("The Secret field is required");
            }
        }

        /// <summary>Gets the access token cache key (unique per credentials, per endpoint)</summary>
        /// <param name="options">Provider's options</param>
        /// <returns>Cache key</returns>
        private static string getTokenCacheKey(OpenConsentOptions options)
        {
            // The secret is hashed to avoid storing it as a plain cache key
            using var hash = SHA256.Create();
            // A null secret is hashed as no bytes so the constructor does not throw.
            // validateOptions rejects it when an operation is called.
            var secretHash = Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(options.Secret ?? "")));

            // The endpoint is part of the key, so production and homologation tokens are never
            // mixed.
            return $"{options.EffectiveEndpoint}|{options.Cnpj}|{secretHash}";
        }
    }
}
