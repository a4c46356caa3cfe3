/*
 * Sends SMS through the TotalVoice HTTP API, for Brazilian numbers only. SendMessageAsync checks
 * the +55 prefix and AccessToken, then posts the local number and text to the sms route with the
 * token attached. Failures map to exceptions. A reply that cannot be parsed on an error status
 * becomes HttpRequestException. A parsed reply with sucesso false becomes TotalVoiceException, or
 * SmsBadNumberException when the API rejects the destination number.
 */
using Melsano.Commons;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class TotalVoiceOptions
    {
        public string AccessToken { get; set; }
        public string Endpoint { get; set; }
    }

    public class TotalVoiceSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "TotalVoice";

        private const string DefaultEndpoint = "https://api.totalvoice.com.br/";
        private const string SupportedCountryPrefix = "+55";

        private readonly IOptions<TotalVoiceOptions> optionsAccessor;
        private readonly ILogger<TotalVoiceSmsServiceProvider> logger;
        private readonly HttpClient httpClient;

        public TotalVoiceSmsServiceProvider(HttpClient httpClient, IOptions<TotalVoiceOptions> optionsAccessor, ILogger<TotalVoiceSmsServiceProvider> logger)
        {
            this.httpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
            this.logger = logger;
        }

        public async Task SendMessageAsync(string number, string message)
        {
            if (!number.StartsWith(SupportedCountryPrefix))
            {
                throw new NotSupportedException($"The {ProviderType} provider only supports sending messages to Brazilian phone numbers ({SupportedCountryPrefix})");
            }

            // Only the digits after +55 are sent; +55 alone leaves an empty string, which is
            // rejected.
            string brazilianPhoneNumber = number.Substring(SupportedCountryPrefix.Length);

            if (String.IsNullOrEmpty(brazilianPhoneNumber))
            {
                throw new InvalidOperationException("Empty phone number");
            }

            TotalVoiceOptions options = optionsAccessor.Value;

            if (String.IsNullOrEmpty(options.AccessToken))
            {
                throw new FormatException($"The {nameof(TotalVoiceOptions.AccessToken)} field is empty");
            }

            var postRequestBody = new SmsPostRequest
            {
                Number = brazilianPhoneNumber,
                Message = message
            };

            // Chained helpers add the token under the Access-Token header name and the
            // SmsPostRequest object as the body.
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, getActionUri("sms"))
                                                .AddHeader("Access-Token", options.AccessToken)
                                                .WithJsonContent(postRequestBody);

            HttpResponseMessage httpResponse = await httpClient.SendAsync(httpRequest);

            string responseBody = await httpResponse.Content.ReadAsStringAsync();

            // Trace logging records the full number, status code and body for every response.
            logger.LogTrace("TotalVoice API response for number {SmsNumber}: {HttpStatusCode} {HttpResponse}", number, httpResponse.StatusCode, responseBody);

            TotalVoiceResponse response;
            try
            {
                // Parsing is tried even on HTTP errors. A parsed error reply falls through to the
                // Success check and yields a TotalVoiceException with the API's details.
                response = JsonConvert.DeserializeObject<TotalVoiceResponse>(responseBody);
            }
            catch when (!httpResponse.IsSuccessStatusCode)
            {
                // The filter catches parse failures only on non-success responses; a parse failure
                // on a success status propagates unchanged.
                throw new HttpRequestException($"TotalVoice API responded with HTTP error {httpResponse.StatusCode} ({httpResponse.ReasonPhrase}) -- {responseBody}");
            }

            // Motive is cast from whatever integer the reply holds to TotalVoiceMotives.
            if (!response.Success)
            {
                var exception = new TotalVoiceException(response.Status, (TotalVoiceMotives)response.Motive, response.Message);
                // A NotAcceptable motive whose message mentions numero_destino, the request field
                // for the destination, is treated as a bad number and wraps the
                // TotalVoiceException.
                if (exception.Motive == TotalVoiceMotives.NotAcceptable && exception.ApiErrorMessage.Contains("numero_destino"))
                {
                    throw new SmsBadNumberException(number, exception);
                }
                else
                {
                    throw exception;
                }
            }
        }

        class TotalVoiceResponse
        {
            [JsonProperty("status")]
            public int Status { get; set; }

            [JsonProperty("sucesso")]
            public bool Success { get; set; }

            [JsonProperty("motivo")]
            public int Motive { get; set; }

            [JsonProperty("mensagem")]
            public string Message { get; set; }
        }

        class SmsPostRequest
        {
            /// <summary>
            /// These serialized names are the API's field names; numero_destino is also the text
            /// looked for in error messages above.
            /// </summary>
            [JsonProperty("numero_destino")]
            public string Number { get; set; }

            [JsonProperty("mensagem")]
            public string Message { get; set; }
        }

        public bool? IsConfigured()
        {
            TotalVoiceOptions opt = optionsAccessor.Value;
            // Returns true when either Endpoint or AccessToken is set, so an endpoint alone
            // counts, although SendMessageAsync still requires AccessToken.
            return (!String.IsNullOrEmpty(opt.Endpoint) || !String.IsNullOrEmpty(opt.AccessToken));
        }

        private Uri getActionUri(string route)
        {
            string baseUri = optionsAccessor.Value.Endpoint;
            // An empty Endpoint uses DefaultEndpoint, and the route is resolved relative to that
            // base.
            return new Uri(new Uri(String.IsNullOrEmpty(baseUri) ? DefaultEndpoint : baseUri), route);
        }
    }
}
