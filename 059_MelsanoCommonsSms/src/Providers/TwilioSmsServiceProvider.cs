/*
 * Sends SMS through the Twilio Messages REST endpoint for the configured account. SendMessageAsync
 * resolves the account SID and auth token via TwilioOptionsExtensions. It posts a form with To,
 * Body and either MessagingServiceSid or From, authenticating with HTTP Basic. On a non-success
 * status it reads the numeric error code from the JSON reply and throws TwilioException, or
 * SmsBadNumberException for invalid destination numbers.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.Sms.Providers
{
    public class TwilioSmsServiceProvider : ISmsServiceProvider
    {
        public const string ProviderType = "Twilio";

        protected HttpClient HttpClient { get; private set; }
        private readonly IOptions<TwilioOptions> optionsAccessor;
        private readonly ILogger<TwilioSmsServiceProvider> logger;

        public TwilioSmsServiceProvider(HttpClient httpClient, IOptions<TwilioOptions> optionsAccessor, ILogger<TwilioSmsServiceProvider> logger)
        {
            HttpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
            this.logger = logger;
        }

        public async Task SendMessageAsync(string number, string message)
        {
            TwilioOptions config = optionsAccessor.Value;

            // Either call throws FormatException when neither the dedicated field nor a sid:token
            // TwilioBasicCredential supplies the value, before any request is built.
            string accountSid = config.GetRequiredAccountSid();
            string authToken = config.GetRequiredAuthToken();

            var form = new Dictionary<string, string>
            {
                { "To", number },
                { "Body", message }
            };

            // A messaging service SID takes precedence: From is then left out of the form, and a
            // configured MessageFrom only produces a warning.
            if (!String.IsNullOrEmpty(config.MessagingServiceSid))
            {
                form.Add("MessagingServiceSid", config.MessagingServiceSid);
                if (!String.IsNullOrEmpty(config.MessageFrom))
                {
                    logger.LogWarning($"Ignoring Twilio setting MessageFrom since MessagingServiceSid is set");
                }
            }
            else
            {
                form.Add("From", config.MessageFrom);
            }

            FormUrlEncodedContent content = new FormUrlEncodedContent(form);

            // The host is fixed rather than configurable; the account SID selects the path.
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"https://api.twilio.com/2010-04-01/Accounts/{accountSid}/Messages.json")
                                    .WithContent(content);

            // The Basic credential is the ASCII bytes of sid:token, Base64-encoded.
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{accountSid}:{authToken}")));

            HttpResponseMessage httpResponse = await HttpClient.SendAsync(httpRequest);

            string httpResponseContent = await httpResponse.Content.ReadAsStringAsync();

            logger.LogTrace("Twilio API response for number {SmsNumber}: {HttpStatusCode} {HttpResponse}", number, httpResponse.StatusCode, httpResponseContent);

            // A success status ends the method without inspecting the reply body.
            if (!httpResponse.IsSuccessStatusCode)
            {
                TwilioErrorCodes errorCode;
                try
                {
                    // First.First is the value of the reply's first JSON property, read as an int.
                    // Any parse or conversion failure falls back to Unknown, and an integer not in
                    // the enum is kept as its raw value.
                    errorCode = (TwilioErrorCodes)JObject.Parse(httpResponseContent).First.First.ToObject<int>();
                }
                catch (Exception ex)
                {
                    logger.LogInformation(SmsEventId.ErrorResponseDecodeFailed, ex, "Error decoding twilio error response");
                    errorCode = TwilioErrorCodes.Unknown;
                }

                var exception = new TwilioException(errorCode, httpResponse.StatusCode, httpResponseContent);
                // Only InvalidToPhoneNumber and InvalidMobileNumber are reported as bad numbers,
                // with the TwilioException as the inner exception.
                if (errorCode == TwilioErrorCodes.InvalidToPhoneNumber ||
                    errorCode == TwilioErrorCodes.InvalidMobileNumber)
                {
                    throw new SmsBadNumberException(number, exception);
                }
                else
                {
                    throw exception;
                }
            }
        }

        public bool? IsConfigured()
        {
            // MessagingServiceSid is not among the fields checked below.
            TwilioOptions config = optionsAccessor.Value;

            // The provider can work if any setting was configured
            return !String.IsNullOrEmpty(config.MessageFrom) ||
                    !String.IsNullOrEmpty(config.AccountSid) ||
                    !String.IsNullOrEmpty(config.AuthToken) ||
                    !String.IsNullOrEmpty(config.TwilioBasicCredential);
        }
    }
}
