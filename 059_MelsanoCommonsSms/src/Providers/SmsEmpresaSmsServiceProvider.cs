/*
 * Sends one SMS through the SmsEmpresa HTTP API, for Brazilian numbers only. SendMessageAsync
 * validates the +55 prefix and the ChaveKey option. It then posts a JSON SmsEmpresaPostRequest to
 * v1/send under the configured or default endpoint. An HTTP failure or a non-OK Situacao becomes
 * an exception. Options are read from optionsAccessor.Value inside each method rather than cached
 * in the constructor.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class SmsEmpresaOptions
    {
        public string Endpoint { get; set; }

        public string ChaveKey { get; set; }
    }

    public class SmsEmpresaSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "SmsEmpresa";

        private readonly IOptions<SmsEmpresaOptions> optionsAccessor;

        private readonly HttpClient httpClient;

        private const string DefaultEndpoint = "https://api.smsempresa.com.br/";

        private const string SupportedCountryPrefix = "+55";

        public SmsEmpresaSmsServiceProvider(HttpClient httpClient, IOptions<SmsEmpresaOptions> optionsAccessor)
        {
            this.httpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
        }

        public async Task SendMessageAsync(string number, string message)
        {
            if (!number.StartsWith(SupportedCountryPrefix))
            {
                throw new NotSupportedException($"The {ProviderType} provider only supports sending messages to Brazilian phone numbers ({SupportedCountryPrefix})");
            }

            // Drops the country prefix, so the API receives only the local digits: +55123 becomes
            // 123, while +55 alone becomes empty and is rejected below.
            string brazilianPhoneNumber = number.Substring(SupportedCountryPrefix.Length);

            if (String.IsNullOrEmpty(brazilianPhoneNumber))
            {
                throw new InvalidOperationException("Empty phone number");
            }

            SmsEmpresaOptions options = optionsAccessor.Value;

            // ChaveKey is checked only after the number, so a bad number is reported before
            // missing configuration.
            if (String.IsNullOrEmpty(options.ChaveKey))
            {
                throw new FormatException($"The {nameof(SmsEmpresaOptions.ChaveKey)} field is empty");
            }

            var postRequestBody = new SmsEmpresaPostRequest
            {
                Number = brazilianPhoneNumber,
                Key = options.ChaveKey,
                Message = message
            };

            // The route is resolved relative to the endpoint. A base path ending in /api gives
            // /v1/send, while /api/ gives /api/v1/send, so a trailing slash keeps the base path.
            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, getActionUri("v1/send"));
            httpRequest.Content = new StringContent(JsonConvert.SerializeObject(postRequestBody), Encoding.UTF8, "application/json");

            HttpResponseMessage httpResponse = await httpClient.SendAsync(httpRequest);

            // The body is read before the status check so that the HTTP error message can include
            // it.
            string responseBody = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"SmsEmpresa API responded with HTTP error {httpResponse.StatusCode} ({httpResponse.ReasonPhrase}) -- {responseBody}");
            }

            // An HTTP success can still carry a failure: only a Situacao equal to OK, ignoring
            // case, counts as sent.
            var response = JsonConvert.DeserializeObject<SmsEmpresaPostReponse>(responseBody);

            if (!response.Situacao.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new SmsEmpresaException(response.Situacao, response.Codigo, response.Id, response.Descricao);
            }
        }

        /// <summary>
        /// Type and Out carry fixed defaults on every request, and Message is serialized under the
        /// name msg.
        /// </summary>
        class SmsEmpresaPostRequest
        {
            public string Key { get; set; }

            public string Number { get; set; }

            [JsonProperty("msg")]
            public string Message { get; set; }

            public string Type { get; set; } = "9";

            public string Out { get; set; } = "json";
        }

        class SmsEmpresaPostReponse
        {
            public string Situacao { get; set; }

            public string Codigo { get; set; }

            public string Id { get; set; }

            public string Descricao { get; set; }
        }

        private Uri getActionUri(string route)
        {
            string baseUri = optionsAccessor.Value.Endpoint;
            // An empty Endpoint falls back to DefaultEndpoint.
            return new Uri(new Uri(String.IsNullOrEmpty(baseUri) ? DefaultEndpoint : baseUri), route);
        }

        public bool? IsConfigured()
        {
            // True exactly when ChaveKey is non-empty; Endpoint is not needed because it has a
            // default.
            return !String.IsNullOrEmpty(optionsAccessor.Value.ChaveKey);
        }
    }
}
