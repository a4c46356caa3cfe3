/*
 * Checks Iugu credentials with at most two throttled, Basic-authenticated GET requests, and only
 * the status codes decide the outcome. The customers list is called first to test the API token.
 * The account endpoint is called only if that call succeeds, so token problems and account
 * problems get separate error codes. Network failures become an unreachable result, and ownership
 * is always reported as unknown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Services.Payments.Settings;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    /// <summary>
    /// Checks Iugu credentials without going through the rest of the integration.
    ///
    /// Two independent things can be wrong and they need different diagnoses, so this reports whether the API
    /// token is accepted at all and then whether the account id belongs to it.
    /// </summary>
    public class IuguCredentialValidator : IPaymentGatewayCredentialValidator
    {
        public const string ApiBaseAddress = "https://api.iugu.com/v1";

        private readonly IHttpClientFactory httpClientFactory;
        private readonly IIuguRequestThrottle throttle;
        private readonly ILogger<IuguCredentialValidator> logger;

        public IuguCredentialValidator(IHttpClientFactory httpClientFactory, IIuguRequestThrottle throttle, ILogger<IuguCredentialValidator> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.throttle = throttle;
            this.logger = logger;
        }

        public PaymentGatewayTypes Gateway => PaymentGatewayTypes.Iugu;

        public async Task<CredentialValidationResult> ValidateAsync(GatewayCredentials credentials, CancellationToken ct = default)
        {
            // Checked before any request, so a missing id uses no throttle slot and no network
            // call. An id made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(credentials.AccountId))
            {
                return CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayCredentialsMissing,
                                                          "Iugu needs the account id to validate the API token against");
            }

            try
            {
                // limit=1 keeps the probe small. Any authenticated list call serves, because only
                // the status code is read.
                var tokenStatus = await getStatusAsync(credentials.ApiKey, "https://api.iugu.com/v1/customers?limit=1", ct);
                if (tokenStatus == HttpStatusCode.Unauthorized || tokenStatus == HttpStatusCode.Forbidden)
                {
                    return CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayCredentialsRejected,
                                                              "Iugu refused the API token");
                }

                // Other statuses outside 2xx, such as 429 or 500, are reported as unexpected and
                // carry the status code, so they are kept apart from a refused token.
                if (!isSuccess(tokenStatus))
                {
                    return CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayCredentialsUnexpected,
                                                              $"Iugu answered HTTP {(int)tokenStatus}",
                                                              (int)tokenStatus);
                }

                var accountStatus = await getStatusAsync(credentials.ApiKey,
                                                         "https://api.iugu.com/v1/accounts/" + Uri.EscapeDataString(credentials.AccountId),
                                                         ct);
                if (isSuccess(accountStatus))
                {
                    return CredentialValidationResult.Valid(credentials.AccountId);
                }

                // The token worked on a request of its own, so a 401/403/404 here means the account id does not
                // belong to this token.
                return accountStatus == HttpStatusCode.Unauthorized || accountStatus is HttpStatusCode.Forbidden or HttpStatusCode.NotFound
                    ? CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayAccountRejected,
                                                         $"Iugu answered HTTP {(int)accountStatus} for the account",
                                                         (int)accountStatus)
                    : CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayCredentialsUnexpected,
                                                         $"Iugu answered HTTP {(int)accountStatus} for the account",
                                                         (int)accountStatus);
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException becomes a result here. Cancellation and any other
                // exception propagate to the caller.
                logger.LogWarning(ex, "Could not reach Iugu to validate credentials");

                return CredentialValidationResult.Invalid(ErrorCodes.PaymentGatewayCredentialsUnreachable, "Iugu could not be reached");
            }
        }

        /// <summary>
        /// Ownership cannot be checked with Iugu, so it is always reported as unknown.
        /// </summary>
        public Task<bool?> OwnsAsync(GatewayCredentials credentials, string gatewayInvoiceKey, string gatewayCustomerKey, CancellationToken ct = default)
            => Task.FromResult<bool?>(null);

        // Authentication failures are decided on the status code alone.
        private async Task<HttpStatusCode> getStatusAsync(string token, string url, CancellationToken ct)
        {
            // Every request waits on the shared throttle first, so a validation whose token passes
            // takes two throttle slots.
            await throttle.WaitAsync(ct);

            using var client = httpClientFactory.CreateClient();

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The token is the user name and the password is empty, so the header value is the
            // Base64 of the token followed by a colon.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                                                                          Convert.ToBase64String(Encoding.UTF8.GetBytes(token + ":")));

            using var response = await client.SendAsync(request, ct);

            // The body is never read. The response is disposed once its status has been taken.
            return response.StatusCode;
        }

        /// <summary>
        /// Only 200 through 299 count: 204 passes, while 301 and 404 do not.
        /// </summary>
        private static bool isSuccess(HttpStatusCode status) => (int)status is >= 200 and < 300;
    }
}
