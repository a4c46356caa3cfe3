/*
 * Sends SMS through the Tigo push API with a single GET request whose query carries the API key,
 * message and number. SendMessageAsync builds the URL and optionally logs it. It fails on a
 * non-success HTTP status, or on a JSON reply whose message is not success. SmsOptions only
 * decides whether the full URL may be logged.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class TigoSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "Tigo";
        private const string DefaultEndpoint = "https://tigob.beekun.com/pushapi";

        private readonly HttpClient httpClient;
        private readonly IOptions<TigoOptions> options;
        private readonly IOptions<SmsOptions> smsOptions;
        private readonly ILogger<TigoSmsServiceProvider> logger;

        public TigoSmsServiceProvider(
            HttpClient httpClient,
            IOptions<TigoOptions> options,
            IOptions<SmsOptions> smsOptions,
            ILogger<TigoSmsServiceProvider> logger)
        {
            this.httpClient = httpClient;
            this.options = options;
            this.smsOptions = smsOptions;
            this.logger = logger;
        }

        public bool? IsConfigured()
        {
            if (String.IsNullOrEmpty(options.Value.ApiKey))
            {
                return false;
            }
            return true;
        }

        public async Task SendMessageAsync(string number, string message)
        {
            // Drops the first character, so +123 becomes 123; the rest of the number is passed as
            // given.
            string target = number.Substring(1); // Remove the leading '+'
            string endpoint = !String.IsNullOrEmpty(options.Value.Endpoint) ? options.Value.Endpoint : DefaultEndpoint;

            // Créer l'URL
            var url = $"{endpoint}?key={Uri.EscapeDataString(options.Value.ApiKey)}" +
                      $"&message={Uri.EscapeDataString(message)}" +
                      $"&msisdn={Uri.EscapeDataString(target)}";

            // The URL above escapes each value with Uri.EscapeDataString. A null ApiKey makes that
            // call throw, the same case in which IsConfigured returns false.
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);

            // The URL contains the API key and the message text, so it is logged only when
            // sensitive data logging is enabled.
            if (smsOptions.Value.SensitiveDataLoggingEnabled)
            {
                logger.LogDebug($"Sending request to Tigo: {httpRequest.Method} {url}");
            }

            HttpResponseMessage httpResponse = await httpClient.SendAsync(httpRequest);

            string httpResponseContent = await httpResponse.Content.ReadAsStringAsync();

            // The response body is logged at debug level regardless of that setting.
            logger.LogDebug("Tigo response: " + httpResponseContent);

            TigoResponse response;
            try
            {
                // The status is checked after the body is read so that the wrapping exception can
                // include it. The HttpRequestException becomes its inner exception.
                httpResponse.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error sending SMS: {httpResponseContent}", ex);
            }

            response = JsonConvert.DeserializeObject<TigoResponse>(httpResponseContent);

            // A missing message is treated as empty and fails the comparison, as does any text
            // other than success in any letter case.
            if (!(response.Message ?? "").Equals(TigoMessages.Success, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Tigo response message does not indicate success: " + JsonConvert.SerializeObject(response));
            }
        }

        class TigoResponse
        {
            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("detail")]
            public string Detail { get; set; }
        }

        private static class TigoMessages
        {
            public const string Success = "success";
        }
    }
}
