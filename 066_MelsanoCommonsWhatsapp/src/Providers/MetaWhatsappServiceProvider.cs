/*
 * Sends WhatsApp template messages to Meta's messages endpoint over an injected HttpClient.
 * SendTemplateMessageAsync builds a template message model and adds header, body and button
 * components only for the parameters supplied. buildRequest serializes that model with snake_case
 * names and string enums, drops nulls, and posts it with a bearer token. The reply text is
 * deserialized into message ids, and a missing or empty list becomes a WhatsappSendException.
 * IsConfigured reports whether the endpoint, access token and phone number id are all set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Melsano.Commons.Whatsapp.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;

namespace Melsano.Commons.Whatsapp.Providers
{
    public class MetaWhatsappServiceProvider : IWhatsappServiceProvider
    {
        public const string ProviderType = "Meta";

        private readonly IOptions<MetaOptions> optionsAccessor;
        private readonly HttpClient httpClient;
        private readonly ILogger<WhatsappSender> logger;
        private readonly JsonSerializerSettings jsonSettings;

        private const string GraphQLVersion = "v16.0";

        public MetaWhatsappServiceProvider(IOptions<MetaOptions> optionsAccessor, HttpClient httpClient, ILogger<WhatsappSender> logger)
        {
            this.optionsAccessor = optionsAccessor;
            this.httpClient = httpClient;
            this.logger = logger;
            // snake_case naming turns MessagingProduct into messaging_product and SubType into
            // sub_type, and ignoring nulls drops Components entirely when no parameters were
            // given.
            jsonSettings = new JsonSerializerSettings()
            {
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                ContractResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() },
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        /// <summary>
        /// Never returns null despite the nullable type; it is true only when all three settings
        /// are non-empty.
        /// </summary>
        public bool? IsConfigured()
        {
            return !string.IsNullOrEmpty(optionsAccessor.Value.Endpoint) &&
                   !string.IsNullOrEmpty(optionsAccessor.Value.AccessToken) &&
                   !string.IsNullOrEmpty(optionsAccessor.Value.PhoneNumberId);
        }

        private HttpRequestMessage buildRequest(WhatsappMessageModel model)
        {
            MetaOptions options = optionsAccessor.Value;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(options.Endpoint), $"{GraphQLVersion}/{options.PhoneNumberId}/messages"))
            {
                Headers =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer", options.AccessToken)
                },
                Content = HttpHelper.BuildJsonContent(model, jsonSettings)
            };
            return request;
        }

        /// <summary>
        /// Wraps each string in a text parameter, keeping input order, and ToList widens the
        /// element type to the base class. An empty list still yields a component, with an empty
        /// parameters array.
        /// </summary>
        private WhatsappComponentModel convertStringListToComponentParameters(List<string> parameters, WhatsappComponentTypes type)
        {
            return new WhatsappComponentModel()
            {
                Type = type,
                Parameters = parameters.ConvertAll(p => new WhatsappTextParameterModel(p)).ToList<WhatsappParameterModel>()
            };
        }
        /// <summary>
        /// A null parameter list is left out, but an empty list still sends a component; an empty
        /// button parameter counts as absent.
        /// </summary>
        public async Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName, List<string> headerParameters = null, List<string> bodyParameters = null, string buttonUrlParameter = null, string languageCode = null)
        {
            WhatsappTemplateMessageModel messageModel =
                new WhatsappTemplateMessageModel()
                {
                    To = to,
                    Template = new WhatsappTemplateModel()
                    {
                        Name = templateName,
                        Language = new WhatsappLanguageModel() { Code = languageCode ?? WhatsappUtil.GetCurrentLanguageCode() }
                    }
                };
            // Components stays null unless at least one kind is present, so a template with no
            // variables sends no components key.
            if (headerParameters != null || bodyParameters != null || !string.IsNullOrEmpty(buttonUrlParameter))
            {
                List<WhatsappComponentModel> components = new List<WhatsappComponentModel>();
                messageModel.Template.Components = components;
                if (headerParameters != null)
                {
                    components.Add(convertStringListToComponentParameters(headerParameters, WhatsappComponentTypes.header));
                }
                if (bodyParameters != null)
                {
                    components.Add(convertStringListToComponentParameters(bodyParameters, WhatsappComponentTypes.body));
                }
                if (!string.IsNullOrEmpty(buttonUrlParameter))
                {
                    // The button component carries a single text parameter plus its constructor
                    // defaults: type button, index "0", subtype url.
                    components.Add(
                        new WhatsappButtonComponentModel()
                        {
                            Parameters = new List<WhatsappParameterModel>()
                            {
                                new WhatsappTextParameterModel(buttonUrlParameter)
                            }
                        });
                }
            }
            HttpRequestMessage request = buildRequest(messageModel);
            HttpResponseMessage response = await httpClient.SendAsync(request);
            string content = await HttpHelper.HandleResponseAsync(response, to, logger);
            string payload = HttpHelper.GetContentOrEmpty(content);
            int statusCode = (int)response.StatusCode;
            // Parsed with the same snake_case settings, so the reply's messages array maps to
            // Messages and each id maps to Id.
            WhatsappMessageResponse result = JsonConvert.DeserializeObject<WhatsappMessageResponse>(content, jsonSettings);
            // A reply without message ids counts as a failed send whatever the status code was,
            // and the exception quotes both the code and the payload.
            if (result?.Messages == null || result.Messages.Count < 1)
            {
                throw new WhatsappSendException(
                    to,
                    string.Format(
                        "Whatsapp message could not be sent. Response was Status Code {0} \r\nResponse: {1}",
                        statusCode, payload),
                    null
                );
            }

            // Copies only the ids into the provider-neutral result, keeping their order.
            return new WhatsappSendResponse()
            {
                Messages = result.Messages.Select(m => new WhatsappSendResponseMessage() { Id = m.Id }).ToList()
            };
        }
    }
}
