/*
 * Sends plain SMS messages through a SOAP gateway. The message is wrapped in a request envelope
 * with the configured origin, the recipient and the body, serialized to XML and posted to the
 * configured endpoint. The reply is then deserialized and its status flag checked. A non-success
 * HTTP status or a false status flag raises an exception; otherwise the message counts as sent.
 * The provider disposes the HttpClient it was given, so that client must not be shared with code
 * that outlives it.
 */
using Request = Melsano.AmpliaRegNg.Site.Services.Alladex.Request;
using Response = Melsano.AmpliaRegNg.Site.Services.Alladex.Response;
using Melsano.Commons.SmsSender;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class AlladexSmsServiceProvider : ISmsSenderProvider, IDisposable
    {
        public const string ProviderType = "Alladex";

        private readonly AlladexSmsServiceOptions options;
        private readonly HttpClient httpClient;
        private readonly ILogger<AlladexSmsServiceProvider> logger;
        private readonly bool enableSensitiveDataLogging;

        public AlladexSmsServiceProvider(
            AlladexSmsServiceOptions options,
            HttpClient httpClient,
            ILogger<AlladexSmsServiceProvider> logger,
            bool enableSensitiveDataLogging)
        {
            this.options = options;
            this.httpClient = httpClient;
            this.logger = logger;
            this.enableSensitiveDataLogging = enableSensitiveDataLogging;
            // The SOAPAction header goes on the client's default headers, so every post made
            // through this client carries it, not only requests from this class.
            httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"http://tempuri.org/SendSMS\"");
        }

        public string Type { get => ProviderType; }

        public bool CanSendMessages { get => true; }

        public bool CanSendTokens { get => false; }

        /// <summary>
        /// No number is filtered out; whether a number is valid is left to the gateway.
        /// </summary>
        public bool CanSendTo(string number) => true;

        public async Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
        {
            var envelope = new Request.Envelope
            {
                Body = new Request.Body
                {
                    SendSMS = new Request.SendSMS
                    {
                        Origin = options.Origin,
                        Number = message.To,
                        Message = message.Body
                    }
                }
            };

            string content;

            // The envelope is serialized to a string rather than a stream so the same text can be
            // logged and then sent as the body.
            using (var stringWriter = new StringWriter())
            {
                var xmlSerializer = new XmlSerializer(typeof(Request.Envelope));
                xmlSerializer.Serialize(stringWriter, envelope);
                content = stringWriter.ToString();            
            }

            // The request XML contains the recipient number and the message text, so it is logged
            // only when sensitive data logging is on.
            if (enableSensitiveDataLogging)
                logger.LogDebug("Alladex SMS gateway request: {Request}", content);

            var stringContent = new StringContent(content, Encoding.UTF8, "text/xml");
            var response = await httpClient.PostAsync(options.Endpoint, stringContent, cancellationToken);

            Response.Envelope responseEnvelope = null;

            // The body is read before the status check so it can be logged and placed in the
            // exception for failed calls too.
            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

            if (enableSensitiveDataLogging)
                logger.LogDebug("Alladex SMS gateway response code {StatusCode} ({StatusCodeNumber}): {Response}", response.StatusCode, (int)response.StatusCode, responseContent);
            else
                logger.LogDebug("Alladex SMS gateway response code {StatusCode} ({StatusCodeNumber})", response.StatusCode, (int)response.StatusCode);

            // The raw response goes into the exception message only under the same flag; otherwise
            // a fixed marker replaces it.
            if (!response.IsSuccessStatusCode)
                throw new Exception($"ALLADEX SMS gateway responded with a status code that does not indicate success: {response.StatusCode} -- response: {(enableSensitiveDataLogging ? responseContent : "[REDACTED]")}");

            var responseXmlSerializer = new XmlSerializer(typeof(Response.Envelope));
            using (var reader = new StringReader(responseContent))
            {
                responseEnvelope = (Response.Envelope)responseXmlSerializer.Deserialize(reader);
            }

            // An HTTP success can still carry a gateway-level failure, which this flag reports.
            var responseContents = responseEnvelope.Body.SendSMSResponse.SendSMSResult;

            if (!responseContents.Status)
                throw new Exception($"Alladex SMS gateway failure. Error: {responseContents.Error}. Message: {responseContents.Message}. Data: {string.Join(",", responseContents.Data)}");

            // Success carries no extra data, so the second argument is null.
            return new SmsSendResult(SmsSendType.Sent, null);
        }

        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
        {
            // CanSendTokens is false, so callers that check it never reach this method.
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // Disposing the provider also disposes the injected HttpClient.
            httpClient.Dispose();
        }
    }
}
