/*
 * Sends SMS text messages to Brazilian numbers through the TotalVoice HTTP API as one
 * ISmsSenderProvider. SendMessageAsync reduces the recipient to a local number and posts it as
 * JSON with the Access-Token header to the sms route that getActionUri builds. It logs the raw
 * reply and turns an unsuccessful reply into an exception. Tokens cannot be sent, and Dispose also
 * disposes the injected HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.TotalVoice {
    internal class TotalVoiceProvider : ISmsSenderProvider
    {
        public const string ProviderType = "TotalVoice";
        private const string DefaultEndpoint = "https://api.totalvoice.com.br/";

        private readonly TotalVoiceOptions options;
        private readonly ILogger<TotalVoiceProvider> logger;
        private readonly HttpClient httpClient;

        public TotalVoiceProvider(
            HttpClient httpClient,
            TotalVoiceOptions options,
            ILogger<TotalVoiceProvider> logger
        ) {
            this.httpClient = httpClient;
            this.options = options;
            this.logger = logger;
        }

        public string Type => ProviderType;
        public bool CanSendMessages => true;
        public bool CanSendTokens => false;

        public bool CanSendTo(string number) => SmsSenderUtil.IsNumberFromBrazil(number);

        public async Task<SmsSendResult> SendMessageAsync(
            SmsMessage message,
            CancellationToken cancellationoken
        ) {
            // The recipient is first reduced to its local Brazilian form. An empty result stops
            // the send before the token check or any request is built.
            var number = SmsSenderUtil.GetLocalBrazilianNumber(message.To, ProviderType);
            if (string.IsNullOrEmpty(number))
                throw new InvalidOperationException("Empty phone number");

            if (string.IsNullOrEmpty(options.AccessToken))
                throw new FormatException("The AccessToken field is empty");

            var payload = new SmsPostRequest {
                Number = number,
                Message = message.Body
            };
            var uri = getActionUri("sms");
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
                .AddHeader("Access-Token", options.AccessToken)
                .WithJsonContent(payload);

            // The body is read whatever the status, because both the trace log and the error
            // handling below need it.
            HttpResponseMessage httpResponse = await httpClient.SendAsync(request, cancellationoken).ConfigureAwait(false);
            string responseContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            logger.LogTrace("TotalVoice API response for number {SmsNumber}: {HttpStatusCode} {HttpResponse}",
                message.To, httpResponse.StatusCode, responseContent);

            TotalVoiceResponse totalVoiceResponse;
            try {
                totalVoiceResponse = JsonConvert.DeserializeObject<TotalVoiceResponse>(responseContent);
            } catch when (!httpResponse.IsSuccessStatusCode) {
                throw
                    new HttpRequestException(
                        $"TotalVoice API responded with HTTP error {httpResponse.StatusCode} ({httpResponse.ReasonPhrase}) -- {responseContent}");
            }

            // Motive is cast straight to TotalVoiceMotives. A NotAcceptable motive whose API
            // message mentions numero_destino is reported as a bad destination number, and every
            // other failure throws the TotalVoiceException itself.
            if (!totalVoiceResponse.Success) {
                var exception = new TotalVoiceException(totalVoiceResponse.Status, (TotalVoiceMotives) totalVoiceResponse.Motive, totalVoiceResponse.Message);
                if (exception.Motive == TotalVoiceMotives.NotAcceptable
                    && exception.ApiErrorMessage.Contains("numero_destino"))
                {
                    throw new SmsBadNumberException(message.To, exception);
                } else {
                    throw exception;
                }
            }

            return new SmsSendResult(SmsSendType.Message);
        }

        private Uri getActionUri(string route)
        {
            var endpoint = options.Endpoint;

            // The relative route is resolved against the base Uri, so a base ending in /v1/ yields
            // .../v1/sms. A base ending in /v1 without the trailing slash would replace that
            // segment and yield .../sms.
            return new Uri(new Uri(string.IsNullOrEmpty(endpoint) ? DefaultEndpoint : endpoint), route);
        }

        /// <summary>
        /// This matches CanSendTokens being false, and any call throws.
        /// </summary>
        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) =>
            throw new NotSupportedException();

        public void Dispose()
        {
            httpClient.Dispose();
        }
    }
}
