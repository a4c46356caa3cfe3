/*
 * Sends verification tokens through the SmsToken HTTP API and cannot send plain messages.
 * SendTokenAsync turns the recipient into an international number without prefix, checks that a
 * key is set, and pads the template for short tokens. It then POSTs camel-cased JSON to
 * token/v1/verify under the configured or default endpoint. An HTTP error or a situation other
 * than OK becomes an exception. The reply id becomes the result. The HttpClient comes from the
 * factory and is disposed along with the provider.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Melsano.Commons.SmsSender.SmsToken
{
    internal class SmsTokenProvider : ISmsSenderProvider
    {
        public const string ProviderType = "SmsToken";
        private const string DefaultEndpoint = "https://api.smstoken.com.br/";
        private const string ExpectedApiResponseSituation = "OK";

        private readonly SmsTokenOptions options;
        private readonly HttpClient httpClient;

        public SmsTokenProvider(SmsTokenOptions options, HttpClient httpClient)
        {
            this.options = options;
            this.httpClient = httpClient;
        }

        public string Type => ProviderType;

        /// <summary>
        /// Callers should check this flag; SendMessageAsync throws NotSupportedException.
        /// </summary>
        public bool CanSendMessages => false;

        public bool CanSendTokens => true;

        /// <summary>
        /// Only Brazilian numbers qualify, as judged by SmsSenderUtil.
        /// </summary>
        public bool CanSendTo(string number) => SmsSenderUtil.IsNumberFromBrazil(number);

        public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)=> throw new NotSupportedException();

        public async Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
        {
            string number = SmsSenderUtil.GetInternationalNumberWithoutPrefix(message.To);

            // The key is checked on each send, not at construction, so a misconfigured instance
            // fails only when used.
            if (string.IsNullOrEmpty(options.Key))
                throw new FormatException("The Key field is empty");

            var request = new SmsTokenVerifyRequest
            {
                Number = number,
                Key = options.Key,
                Template = AdaptTemplateWithLeadingZeroes(message.Template, message.Token.ToString().Length),
                Code = message.Token,
            };
            // getActionUri resolves the route against the endpoint, and serializerSettings gives
            // camelCase names and drops nulls, so a null Code is omitted from the body.
            var httpMessage = new HttpRequestMessage(HttpMethod.Post, getActionUri("token/v1/verify"))
            {
                Content = new StringContent(JsonConvert.SerializeObject(request, serializerSettings), Encoding.UTF8, "application/json")
            };
            // The body is read before the status check so an HTTP error message can carry the
            // API's reply text.
            var httpResponse = await httpClient.SendAsync(httpMessage, cancellationToken).ConfigureAwait(false);
            string json = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"SmsToken API responded with HTTP error {httpResponse.StatusCode} ({httpResponse.ReasonPhrase}) -- {json}");
            }

            var response = JsonConvert.DeserializeObject<SmsTokenVerifyReponse>(json);
            // The situation is compared case-insensitively, so "ok" and "OK" both count as
            // success.
            if (!response.Situacao.Equals(ExpectedApiResponseSituation, StringComparison.InvariantCultureIgnoreCase))
                throw new SmsTokenException(response.Situacao, response.Code, response.Id, response.Descricao);

            return new SmsSendResult(SmsSendType.Token, response.Id);
        }


        // Prefixes the token placeholder with leading zeroes when the template expects more digits
        // than the token has
        internal static string AdaptTemplateWithLeadingZeroes(string templateMessage, int tokenLength)
        {
            // The placeholder's digit count comes from the template; if it is not larger than the
            // token's length, the template is returned unchanged.
            var details = SmsSenderUtil.ExtractTemplateDetails(templateMessage);
            if (details.Digits <= tokenLength)
                return templateMessage;
            // Example: the placeholder asks for 6 digits and the token is 42, so the length is 2
            // and leadingZeroes is 4.
            int leadingZeroes = details.Digits - tokenLength;
            // The placeholder minus its first character is rebuilt with leadingZeroes + 1 pieces:
            // "0" for the first leadingZeroes indices, then "{9" for the last one. In the example
            // that is four zeroes followed by "{9".
            string replacementPlaceholder = SmsSenderUtil.ReplaceDigitsWithSequence(
                details.Placeholder.Substring(1, details.Placeholder.Length - 1),
                i => i < leadingZeroes ? "0" : "{9",
                leadingZeroes + 1);
            return templateMessage.Replace(details.Placeholder, replacementPlaceholder);
        }

        /// <summary>
        /// Shared by all instances; request properties go out as key, number, template and code.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Formatting = Formatting.None,
        };


        private Uri getActionUri(string route)
        {
            string baseUri = options.Endpoint;
            // Relative resolution drops the base's last path segment unless it ends with a slash,
            // so a custom Endpoint should end with "/" to keep its full path.
            return new Uri(new Uri(string.IsNullOrEmpty(baseUri) ? DefaultEndpoint : baseUri), route);
        }

        /// <summary>
        /// The provider owns the client it was handed and disposes it.
        /// </summary>
        public void Dispose() => httpClient.Dispose();
    }
}
