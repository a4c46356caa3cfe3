/*
 * Sends SMS through the Zenvia REST API, for Brazilian numbers only. SendMessageAsync validates
 * the number and the Account and Password options, then posts a JSON body wrapped in
 * sendSmsRequest with Basic authentication. It checks both the HTTP status and the statusCode
 * inside sendSmsResponse. Any non-zero or non-numeric status becomes a ZenviaException, rewrapped
 * as SmsBadNumberException for number-related codes.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class ZenviaSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "Zenvia";

        private const string JsonMimeType = "application/json";
        private const string DefaultEndpoint = "https://api-rest.zenvia.com/";
        private const string SupportedCountryPrefix = "+55";

        private readonly IOptions<ZenviaOptions> optionsAccessor;
        private readonly HttpClient httpClient;

        public ZenviaSmsServiceProvider(HttpClient httpClient, IOptions<ZenviaOptions> optionsAccessor)
        {
            this.optionsAccessor = optionsAccessor;
            this.httpClient = httpClient;
        }

        public async Task SendMessageAsync(string number, string message)
        {
            if (!number.StartsWith(SupportedCountryPrefix))
            {
                throw new NotSupportedException($"The {ProviderType} provider only supports sending messages to Brazilian phone numbers ({SupportedCountryPrefix})");
            }

            // This only checks that something follows +55; the prefix itself stays in the number
            // sent below.
            if (String.IsNullOrEmpty(number.Substring(SupportedCountryPrefix.Length)))
            {
                throw new InvalidOperationException("Empty phone number");
            }


            ZenviaOptions options = optionsAccessor.Value;

            // Both credentials are required; Account is checked first, so a configuration missing
            // both reports Account.
            if (String.IsNullOrEmpty(options.Account))
            {
                throw new FormatException($"The {nameof(ZenviaOptions.Account)} field is empty");
            }

            if (String.IsNullOrEmpty(options.Password))
            {
                throw new FormatException($"The {nameof(ZenviaOptions.Password)} field is empty");
            }

            // To removes every plus sign but keeps the country code, so +55123 becomes 55123.
            var postRequestBody = new ZenviaPostRequest
            {
                To = number.Replace("+", string.Empty),
                Message = message
            };

            // The Basic credential is the ASCII bytes of account:password, Base64-encoded.
            string authBasic = Convert.ToBase64String(Encoding.ASCII.GetBytes(options.Account + ":" + options.Password));

            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, getActionUri("services/send-sms"));
            httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authBasic);
            httpRequest.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(JsonMimeType));
            // The request is wrapped so the JSON has a sendSmsRequest object holding to, msg and
            // callbackOption, the last sent as NONE.
            httpRequest.Content = new StringContent(JsonConvert.SerializeObject(new ZenviaBasePostRequest(postRequestBody)), Encoding.UTF8, JsonMimeType);

            HttpResponseMessage httpResponse = await httpClient.SendAsync(httpRequest);

            string responseBody = await httpResponse.Content.ReadAsStringAsync();

            try
            {
                // The body was read first, so a non-success status is rethrown with the body in
                // the message and the HttpRequestException as the inner exception.
                httpResponse.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error sending SMS: {responseBody}", ex);
            }

            // SendSmsResponse has no JsonProperty attribute; Json.NET matches the reply's property
            // name without regard to case.
            var response = JsonConvert.DeserializeObject<ZenviaBasePostResponse>(responseBody);

            // A null result, or a reply without sendSmsResponse, is treated as a format error
            // rather than as success.
            if (response == null || response.SendSmsResponse == null)
            {
                throw new Exception($"Error sending SMS - response does not have expected format: {responseBody}");
            }

            ZenviaPostResponse sendResponse = response.SendSmsResponse;
            int statusCodeAsInt;

            // Only a status that parses to 0 counts as sent; 2, 99 or a non-numeric value all
            // throw.
            if (!int.TryParse(sendResponse.StatusCode, out statusCodeAsInt) || statusCodeAsInt != 0)
            {
                var exception = new ZenviaException(sendResponse.StatusCode, sendResponse.StatusDescription, sendResponse.DetailCode, sendResponse.DetailDescription);
                // Bad numbers are status BlockedInvalidNumber, or status Error with detail
                // IncorrectOrIncompleteToNumber or BadNumber. A null code never matches these
                // comparisons.
                if (exception.StatusCode == ZenviaStatusCodes.BlockedInvalidNumber ||
                    (exception.StatusCode == ZenviaStatusCodes.Error &&
                        (exception.DetailCode == ZenviaDetailCodes.IncorrectOrIncompleteToNumber || exception.DetailCode == ZenviaDetailCodes.BadNumber)))
                {
                    throw new SmsBadNumberException(number, exception);
                }
                else
                {
                    throw exception;
                }
            }
        }

        class ZenviaBasePostRequest
        {
            [JsonProperty("sendSmsRequest")]
            public ZenviaPostRequest SendSmsRequest { get; set; }

            public ZenviaBasePostRequest()
            { }

            public ZenviaBasePostRequest(ZenviaPostRequest request)
            {
                this.SendSmsRequest = request;
            }
        }

        class ZenviaPostRequest
        {
            [JsonProperty("to")]
            public string To { get; set; }

            [JsonProperty("msg")]
            public string Message { get; set; }

            [JsonProperty("callbackOption")]
            public string CallbackOption { get; set; } = "NONE";
        }

        class ZenviaBasePostResponse
        {
            public ZenviaPostResponse SendSmsResponse { get; set; }

            public ZenviaBasePostResponse()
            { }

            public ZenviaBasePostResponse(ZenviaPostResponse response)
            {
                this.SendSmsResponse = response;
            }
        }

        class ZenviaPostResponse
        {
            public string StatusCode { get; set; }

            public string StatusDescription { get; set; }

            public string DetailCode { get; set; }

            public string DetailDescription { get; set; }
        }

        private Uri getActionUri(string route)
        {
            string baseUri = optionsAccessor.Value.Endpoint;
            return new Uri(new Uri(String.IsNullOrEmpty(baseUri) ? DefaultEndpoint : baseUri), route);
        }

        public bool? IsConfigured()
        {
            // Both Account and Password must be set, matching the checks in SendMessageAsync;
            // Endpoint has a default.
            return !String.IsNullOrEmpty(optionsAccessor.Value.Account) && !String.IsNullOrEmpty(optionsAccessor.Value.Password);
        }
    }
}
