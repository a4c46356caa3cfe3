/*
 * Sends WhatsApp template messages through Zenvia's v2 messages endpoint. SendTemplateMessageAsync
 * flattens the header, body and button parameters into one field dictionary with indexed keys and
 * resolves the template id through the configured language map. It then posts a camelCase JSON
 * body authenticated by an X-API-TOKEN header. The id from the reply becomes the single message in
 * the returned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Melsano.Commons.Whatsapp.Models;
using Melsano.Commons.Whatsapp.Models.Zenvia;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;

namespace Melsano.Commons.Whatsapp.Providers
{
    public class ZenviaWhatsappServiceProvider : IWhatsappServiceProvider
    {
        public const string ProviderType = "Zenvia";
        private readonly IOptions<ZenviaOptions> optionsAccessor;
        private readonly HttpClient httpClient;
        private readonly ILogger<WhatsappSender> logger;
        private readonly JsonSerializerSettings jsonSettings;

        public ZenviaWhatsappServiceProvider(IOptions<ZenviaOptions> optionsAccessor, HttpClient httpClient, ILogger<WhatsappSender> logger)
        {
            this.optionsAccessor = optionsAccessor;
            this.httpClient = httpClient;
            this.logger = logger;
            jsonSettings = new JsonSerializerSettings()
            {
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                ContractResolver = new DefaultContractResolver() { NamingStrategy = new CamelCaseNamingStrategy() },
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        /// <summary>
        /// Endpoint has a default, so in practice this depends on ApiToken and PhoneNumber being
        /// set.
        /// </summary>
        public bool? IsConfigured()
        {
            return !string.IsNullOrEmpty(optionsAccessor.Value.Endpoint) &&
                   !string.IsNullOrEmpty(optionsAccessor.Value.ApiToken) &&
                   !string.IsNullOrEmpty(optionsAccessor.Value.PhoneNumber);
        }

        /// <summary>
        /// Keys are "{type}_{index}" counting from zero, so body ["a", "b"] gives body_0 = "a" and
        /// body_1 = "b". A null list adds nothing, and the indexer overwrites an existing key
        /// instead of throwing.
        /// </summary>
        private void addListParametersToFields(Dictionary<string, string> fields, string parameterType, List<string> parameters)
        {
            if (parameters == null)
            {
                return;
            }
            for (int i = 0; i < parameters.Count; i++)
            {
                fields[string.Format("{0}_{1}", parameterType, i)] = parameters[i];
            }
        }

        private HttpRequestMessage buildRequest(ZenviaWhatsappMessageModel model)
        {
            ZenviaOptions options = optionsAccessor.Value;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(options.Endpoint), "/v2/channels/whatsapp/messages"))
            {
                Headers =
                {
                    { "X-API-TOKEN" , options.ApiToken }
                },
                Content = HttpHelper.BuildJsonContent(model, jsonSettings)
            };
            return request;
        }

        /// <summary>
        /// Resolves in three steps: the exact "name-language" key, then the first key containing
        /// the name anywhere, then the name unchanged. The language code is only defaulted when a
        /// map exists.
        /// </summary>
        private string getLanguageTemplateName(string templateName, string languageCode)
        {
            Dictionary<string, string> map = optionsAccessor.Value.LanguageTemplateMap;
            if (map == null)
            {
                return templateName;
            }
            // The languageCode may not match the key languageCode exactly
            if (languageCode == null)
            {
                languageCode = WhatsappUtil.GetCurrentLanguageCode();
            }
            string key = templateName + "-" + languageCode;
            if (map.ContainsKey(key))
            {
                return (map[key]);
            }
            logger.LogWarning("Could not find exact language template for key " + key);
            // This is a case-sensitive substring match, so "code" would also hit
            // "authenticationcode-en". The key picked depends on the dictionary's enumeration
            // order and may belong to another language.
            string partialKey = map.Keys.FirstOrDefault(k => k.Contains(templateName));
            if (partialKey != null)
            {
                return (map[partialKey]);
            }
            return templateName;
        }

        public async Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName, List<string> headerParameters = null, List<string> bodyParameters = null, string buttonUrlParameter = null, string languageCode = null)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            addListParametersToFields(fields, "header", headerParameters);
            addListParametersToFields(fields, "body", bodyParameters);
            // A non-empty button parameter becomes button_0.
            addListParametersToFields(fields, "button", string.IsNullOrEmpty(buttonUrlParameter) ? null : new List<string>() { buttonUrlParameter });
            if (!string.IsNullOrEmpty(buttonUrlParameter))
            {
                // When the body holds exactly one parameter and it equals the button parameter, a
                // token field with the same value is also added. For example, body ["123456"] with
                // button "123456" fills body_0, button_0 and token.
                if (bodyParameters?.Count == 1 && bodyParameters.First() == buttonUrlParameter)
                {
                    fields["token"] = buttonUrlParameter;
                }
            }
            ZenviaWhatsappMessageModel messageModel =
                new ZenviaWhatsappMessageModel()
                {
                    From = optionsAccessor.Value.PhoneNumber,
                    To = to,
                    Contents = new List<ZenviaWhatsappMessageContentModel>() {
                        new ZenviaWhatsappMessageContentModel() { 
                            // languageCode only affects which template id is chosen; the content
                            // built here sets no language.
                            Type = ZenviaMessageContentTypes.template, 
                            TemplateId = getLanguageTemplateName(templateName, languageCode), 
                            Fields = fields 
                        }
                    }
                };

            HttpRequestMessage request = buildRequest(messageModel);
            HttpResponseMessage response = await httpClient.SendAsync(request);
            string content = await HttpHelper.HandleResponseAsync(response, to, logger);
            // Parsed with the same camelCase settings, and only the reply's Id is used.
            ZenviaMessageResponse result = JsonConvert.DeserializeObject<ZenviaMessageResponse>(content, jsonSettings);

            return new WhatsappSendResponse()
            {
                Messages = new List<WhatsappSendResponseMessage>() { new WhatsappSendResponseMessage() { Id = result.Id } }
            };
        }
    }
}
