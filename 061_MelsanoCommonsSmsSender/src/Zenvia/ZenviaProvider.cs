/*
 * Sends plain SMS to Brazilian numbers through Zenvia's REST API with basic authentication; it
 * does not send tokens. SendMessageAsync checks the account and password, then POSTs the wrapped
 * message as JSON to services/send-sms. A reply is checked in three stages: HTTP status, expected
 * JSON envelope, then a Zenvia status code of 0. Failures that point to a bad recipient become
 * SmsBadNumberException, and other API failures become ZenviaException. Zenvia returns no message
 * id here, so the result carries none.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.Zenvia
{
    internal class ZenviaProvider : ISmsSenderProvider
    {
        public const string ProviderType = "Zenvia";
        private const string JsonMimeType = "application/json";
        private const string DefaultEndpoint = "https://api-rest.zenvia.com/";

        private readonly ZenviaOptions options;
        private readonly HttpClient httpClient;

        public ZenviaProvider(ZenviaOptions options, HttpClient httpClient)
        {
            this.options = options;
            this.httpClient = httpClient;
        }

        public string Type => ProviderType;

        public bool CanSendMessages => true;

        public bool CanSendTokens => false;

        /// <summary>
        /// Only Brazilian numbers qualify, as judged by SmsSenderUtil.
        /// </summary>
        public bool CanSendTo(string number) => SmsSenderUtil.IsNumberFromBrazil(number);

        public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
        {
            // Both credentials are checked on each send, before any request is built.
            if (string.IsNullOrEmpty(options.Account))
                throw new FormatException("The Account field is empty");
            if (string.IsNullOrEmpty(options.Password))
                throw new FormatException("The Password field is empty");

            var apiMessage = new ZenviaPostRequest
            {
                To = SmsSenderUtil.GetInternationalNumberWithoutPrefix(message.To),
                Message = message.Body,
            };
            var request = new HttpRequestMessage(HttpMethod.Post, getActionUri("services/send-sms"));
            request.Headers.Authorization = SmsSenderUtil.CreateBasicAuthenticationHeader(options.Account, options.Password);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMimeType));
            // The message is wrapped in the envelope type and serialized with default Newtonsoft
            // settings, unlike the camelCase settings used for SmsToken.
            request.Content = new StringContent(JsonConvert.SerializeObject(new ZenviaBasePostRequest(apiMessage)), Encoding.UTF8, JsonMimeType);

            var httpResponse = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The body is read first so that each later error can include the raw reply.
            string responseString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                httpResponse.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception("Error sending SMS: " + responseString, ex);
            }

            var responseMessage = JsonConvert.DeserializeObject<ZenviaBasePostResponse>(responseString);
            // A null result, for example from an empty body, or a reply without the
            // sendSmsResponse part is reported with the raw text.
            if (responseMessage == null || responseMessage.SendSmsResponse == null)
            {
                throw new Exception("Error sending SMS - response does not have expected format: " + responseString);
            }
            var response = responseMessage.SendSmsResponse;
            // Only the text "0" counts as success: "10", "" or a non-numeric value all lead to an
            // exception.
            if (!int.TryParse(response.StatusCode, out int statusCode) || statusCode != 0)
            {
                var exception = new ZenviaException(response.StatusCode, response.StatusDescription, response.DetailCode, response.DetailDescription);
                // A blocked invalid number, or a generic error whose detail is an incorrect,
                // incomplete or bad number, becomes SmsBadNumberException with the Zenvia
                // exception inside, so callers can handle bad recipients apart from other
                // failures.
                if (exception.StatusCode == ZenviaStatusCodes.BlockedInvalidNumber ||
                    (exception.StatusCode == ZenviaStatusCodes.Error &&
                     (exception.DetailCode == ZenviaDetailCodes.IncorrectOrIncompleteToNumber ||
                      exception.DetailCode == ZenviaDetailCodes.BadNumber)))
                    throw new SmsBadNumberException(message.To, exception);
                throw exception;
            }

            // The reply carries no id to return, so the result's id is null.
            return new SmsSendResult(SmsSendType.Message, null);
        }

        private Uri getActionUri(string route)
        {
            string baseUri = options.Endpoint;
            // As with SmsToken, a custom Endpoint without a trailing slash loses its last path
            // segment when the route is resolved.
            return new Uri(new Uri(string.IsNullOrEmpty(baseUri) ? DefaultEndpoint : baseUri), route);
        }

        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken) => throw new NotSupportedException();

        public void Dispose() => httpClient.Dispose();
    }
}
