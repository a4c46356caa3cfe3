/*
 * Sends SMS text messages to any number through Twilio's Messages REST endpoint as one
 * ISmsSenderProvider. SendMessageAsync builds a form body from the message and options and posts
 * it with HTTP Basic credentials made from the account SID and auth token. It logs the raw reply
 * and maps a failed status to a TwilioException, or to an SmsBadNumberException for the two
 * invalid-number codes. Tokens cannot be sent, and Dispose disposes the injected HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Melsano.Commons.SmsSender.Twilio
{
    internal class TwilioProvider : ISmsSenderProvider
    {
        public const string ProviderType = "Twilio";
        private HttpClient httpClient { get; set; }

        private readonly TwilioOptions options;
        private readonly ILogger<TwilioProvider> logger;

        public TwilioProvider(
            HttpClient httpClient,
            TwilioOptions options,
            ILogger<TwilioProvider> logger
        ) {
            this.httpClient = httpClient;
            this.options = options;
            this.logger = logger;
        }

        public string Type => ProviderType;
        public bool CanSendMessages => true;
        public bool CanSendTokens => false;
        public bool CanSendTo(string number) => true; // everyone is on the planet earth

        public async Task<SmsSendResult> SendMessageAsync(
            SmsMessage message,
            CancellationToken cancellationToken
        ) {
            // Both values are read before the form is built and are used twice: the SID in the URL
            // path, and the pair together in the Basic header.
            var accountSid = options.GetRequiredAccountSid();
            var authToken = options.GetRequiredAuthToken();

            var form = new Dictionary<string, string>() {
                { "To", message.To },
                { "Body", message.Body }
            };
            // A messaging service SID takes precedence over a sender number, so only one of the
            // two goes into the form. A MessageFrom that is also set is then only reported in a
            // warning.
            if (!string.IsNullOrEmpty(options.MessagingServiceSid)) {
                form.Add("MessagingServiceSid", options.MessagingServiceSid);

                if (!string.IsNullOrEmpty(options.MessageFrom))
                    logger.LogWarning("Ignoring Twilio setting MessageFrom since MessagingServiceSid is set");
            } else {
                form.Add("From", options.MessageFrom);
            }
            // RiskCheck is sent only when the message sets pumping protection explicitly: true
            // becomes enable and false becomes disable. Null leaves the field out of the form.
            if (message.UsePumpingProtection != null) {
                form.Add("RiskCheck", parseOption(message.UsePumpingProtection.Value));
            }
            var content = new FormUrlEncodedContent(form);

            var request = new HttpRequestMessage(HttpMethod.Post, $"https://api.twilio.com/2010-04-01/Accounts/{accountSid}/Messages.json")
                .WithContent(content);
            request.Headers.Authorization = SmsSenderUtil.CreateBasicAuthenticationHeader(accountSid, authToken);

            var httpResponse = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var responseContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            logger.LogTrace("Twilio API response for number {SmsNumber}: {HttpStatusCode} {HttpResponse}",
                message.To, httpResponse.StatusCode, responseContent
            );
            if (!httpResponse.IsSuccessStatusCode) {
                TwilioErrorCodes errorCode;
                try {
                    // This takes the value of the first property of the error JSON as an integer,
                    // so a body starting with {"code": 123, ...} yields 123. The code must
                    // therefore be the first property. Any parse or shape failure falls back to
                    // Unknown, so a TwilioException is still thrown.
                    errorCode = (TwilioErrorCodes) JObject.Parse(responseContent).First!.First!.ToObject<int>();
                } catch (Exception e) {
                    logger.LogInformation(SmsSenderEventIds.ErrorResponseDecodeFailed, e, "Error decoding twilio error response");
                    errorCode = TwilioErrorCodes.Unknown;
                }

                var exception = new TwilioException(errorCode, httpResponse.StatusCode, responseContent);
                // Only the two invalid-number codes become SmsBadNumberException, wrapping the
                // TwilioException. Every other code, including Unknown, throws the TwilioException
                // itself.
                if (errorCode == TwilioErrorCodes.InvalidToPhoneNumber
                    || errorCode == TwilioErrorCodes.InvalidMobileNumber) {
                    throw new SmsBadNumberException(message.To, exception);
                } else {
                    throw exception;
                }
            }

            return new SmsSendResult(SmsSendType.Message);
        }

        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) =>
            throw new NotSupportedException();

        private string parseOption(bool option) {
            return option ? "enable" : "disable";
        }

        /// <summary>
        /// Disposing the provider disposes the HttpClient passed to it, so that client must not be
        /// used by anything that outlives the provider.
        /// </summary>
        public void Dispose() {
            httpClient.Dispose();
        }
    }
}
