/*
 * Sends plain SMS through Tigo with a single GET request whose query carries the key, the text and
 * the number; it does not send tokens. The URL is built from the configured or default endpoint.
 * When the shared sensitive-data logging switch is on, the URL is logged with the key masked. The
 * reply body is logged and checked first for HTTP success, then for a "success" message. Its id is
 * returned.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Tigo
{
    internal class TigoProvider : ISmsSenderProvider
    {
        public const string ProviderType = "Tigo";
        private const string DefaultEndpoint = "https://tigob.beekun.com/pushapi";
        private readonly HttpClient httpClient;
        private readonly TigoOptions options;
        private readonly IOptions<SmsSenderServicesOptions> smsOptions;
        private readonly ILogger<TigoProvider> logger;

        public TigoProvider(HttpClient httpClient, TigoOptions options, IOptions<SmsSenderServicesOptions> smsOptions, ILogger<TigoProvider> logger)
        {
            this.httpClient = httpClient;
            this.options = options;
            this.smsOptions = smsOptions;
            this.logger = logger;
        }

        public string Type => ProviderType;

        public bool CanSendMessages => true;

        public bool CanSendTokens => false;

        /// <summary>
        /// Unlike the Brazil-only providers, this one accepts any number.
        /// </summary>
        public bool CanSendTo(string number) => true;

        public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
        {
            string number = SmsSenderUtil.GetInternationalNumberWithoutPrefix(message.To);

            // Unlike the other providers, a missing key here raises InvalidOperationException, not
            // FormatException.
            if (string.IsNullOrEmpty(options.ApiKey))
                throw new InvalidOperationException("The ApiKey field is empty");

            string baseUrl = !string.IsNullOrEmpty(options.Endpoint) ? options.Endpoint : DefaultEndpoint;
            // Each value is escaped, so a body like "A&B" goes out as "A%26B" and cannot break
            // into a new query parameter.
            string fullUrl = baseUrl + "?key=" + Uri.EscapeDataString(options.ApiKey) +
                             "&message=" + Uri.EscapeDataString(message.Body) +
                             "&msisdn=" + Uri.EscapeDataString(number);

            var request = new HttpRequestMessage(HttpMethod.Get, fullUrl);

            // The URL holds the message text and number, so it is logged only with this switch on,
            // and the key is swapped for "***" by matching the escaped key just after "?key=".
            if (smsOptions.Value.EnableSensitiveDataLogging)
            {
                string loggedUrl = fullUrl.Replace("?key=" + Uri.EscapeDataString(options.ApiKey), "?key=***");
                logger.LogDebug($"Sending request to Tigo: {request.Method} {loggedUrl}");
            }

            var httpResponse = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

            string responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The reply body is logged at debug level on every call, whether or not the switch is
            // on.
            logger.LogDebug("Tigo response: " + responseString);

            try
            {
                // A non-success status is rethrown as a plain Exception that carries the body,
                // with the HttpRequestException as its inner exception.
                httpResponse.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception("Error sending SMS: " + responseString, ex);
            }

            var response = JsonConvert.DeserializeObject<TigoResponse>(responseString);
            // A missing message is treated as "", so it counts as failure rather than throwing
            // NullReferenceException.
            if (!(response.Message ?? "").Equals("success", StringComparison.OrdinalIgnoreCase))
                throw new TigoException(response);

            return new SmsSendResult(SmsSendType.Message, response.Id);
        }

        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) => throw new NotSupportedException();

        public void Dispose() => httpClient.Dispose();
    }
}
