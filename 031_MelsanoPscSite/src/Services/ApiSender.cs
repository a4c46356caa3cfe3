/*
 * Serializes a model to JSON and sends it to the URL in an ApiSenderConfiguration, using that
 * configuration's auth type and token. A non-success response is logged with its status, reason,
 * body and request URI, then raised as an exception.
 */
using Melsano.Psc.Api.Configuration;
using Melsano.Psc.Site.Classes;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Services
{
    public class ApiSender : IApiSender
    {
        private readonly ILogger<ApiSender> logger;
        private readonly IHttpClientFactory clientFactory;

        public ApiSender(ILogger<ApiSender> logger, IHttpClientFactory clientFactory)
        {
            this.logger = logger;
            this.clientFactory = clientFactory;
        }

        /// <summary>
        /// The body is read only on failure. EnsureSuccessStatusCode runs after the log call, so
        /// callers get an exception and the log keeps the details.
        /// </summary>
        public async Task SendAsync(ApiSenderConfiguration apiSenderConfig, object model)
        {
            string strModel = JsonUtils.Serialize(model);

            HttpRequestMessage request = JsonUtils.BuildJsonRequest(apiSenderConfig.Url, apiSenderConfig.AuthType, apiSenderConfig.Token, strModel);

            // Each call creates a new client from the factory. URL, auth and content all come from
            // the request built above, not from client settings.
            var httpClient = clientFactory.CreateClient();
            var response = await httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                string sContent = content;
                // An empty body is logged as <Empty> so the Response field is never blank.
                logger.LogError("API error: Status Code {StatusCode} ReasonPhrase {ReasonPhrase} \r\nResponse: {content} for request:\r\n{RequestUri}",
                    (int)response.StatusCode,
                    response.ReasonPhrase,
                    sContent.Length > 0 ? sContent : "<Empty>",
                    response.RequestMessage.RequestUri);
            }
            response.EnsureSuccessStatusCode();
        }
    }
}
