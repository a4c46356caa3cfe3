/*
 * Sends WhatsApp template messages over HTTP and defines the request and response shapes that are
 * serialized for that call. SendTemplateMessageAsync builds a WhatsappTemplateMessageModel from
 * the caller's strings and turns each parameter list into a component. When no language is given,
 * it takes one from WhatsappUtil. buildRequest serializes the model with the shared snake_case,
 * string-enum, null-omitting settings and adds the bearer token from WhatsappConfig. The reply is
 * logged on failure, checked for a success status, and parsed to confirm that at least one message
 * id came back.
 */
using System.Text;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Melsano.Signer.Site.Services
{
    public interface IWhatsappSender
    {
        Task SendTemplateMessageAsync(string to, string templateName,
            List<string>? headerParameters = null,
            List<string>? bodyParameters = null,
            string? buttonUrlParameter = null,
            string? languageCode = null);
    }

    /// <summary>
    /// StringEnumConverter writes member names as they are spelled, so this lowercase spelling
    /// becomes the "type" value in the JSON.
    /// </summary>
    public enum WhatsappComponentTypes
    {
        header,
        body,
        footer,
        button
    }

    public enum WhatsappParameterTypes
    {
        text
    }

    public class WhatsappMessageModel
    {
        public string To { get; set; } = null!;

        /// <summary>
        /// The snake_case naming strategy writes this as "messaging_product", and the private
        /// setter keeps it at this value.
        /// </summary>
        public string MessagingProduct { get; private set; } = "whatsapp";

        public string RecipientType { get; private set; } = "individual";
    }

    public class WhatsappTemplateMessageModel : WhatsappMessageModel
    {
        public WhatsappTemplateModel Template { get; set; } = null!;

        public string Type { get; private set; } = "template";
    }

    public class WhatsappMessageResponse
    {
        public List<WhatsappMessageResultModel> Messages { get; set; } = null!;
    }

    public class WhatsappMessageResultModel
    {
        public string Id { get; set; } = null!;
    }

    public class WhatsappTemplateModel
    {
        public string Name { get; set; } = null!;

        public WhatsappLanguageModel Language { get; set; } = null!;

        public List<WhatsappComponentModel>? Components { get; set; }
    }

    public class WhatsappLanguageModel
    {
        public string Code { get; set; } = null!;
    }

    public class WhatsappComponentModel
    {
        public WhatsappComponentTypes Type { get; set; }

        /// <summary>
        /// Newtonsoft serializes list elements by their runtime type, so WhatsappTextParameterModel
        /// entries also emit their "text" field.
        /// </summary>
        public List<WhatsappParameterModel> Parameters { get; set; } = null!;
    }

    public class WhatsappButtonComponentModel : WhatsappComponentModel
    {
        /// <summary>
        /// This is kept as a string so it serializes as "0" rather than a number; SubType is
        /// written as "sub_type".
        /// </summary>
        public string Index { get; set; } = "0";

        public string SubType { get; set; } = "url";

        public WhatsappButtonComponentModel()
        {
            Type = WhatsappComponentTypes.button;
        }
    }

    public class WhatsappParameterModel
    {
        public WhatsappParameterTypes Type { get; set; }
    }

    public class WhatsappTextParameterModel : WhatsappParameterModel
    {
        public string Text { get; set; } = null!;

        public WhatsappTextParameterModel()
        {
            Type = WhatsappParameterTypes.text;
        }

        public WhatsappTextParameterModel(string text) : this()
        {
            Text = text;
        }
    }

    public class WhatsappSender : IWhatsappSender
    {
        private const string GraphQLVersion = "v16.0";

        private readonly ILogger<WhatsappSender> logger;
        private readonly IHttpClientFactory clientFactory;
        private readonly IOptions<WhatsappConfig> whatsappConfig;
        /// <summary>
        /// These settings are shared by request serialization and response parsing.
        /// SnakeCaseNamingStrategy maps RecipientType to "recipient_type", and
        /// NullValueHandling.Ignore drops unset members such as a null Components list.
        /// </summary>
        private JsonSerializerSettings jsonSettings;

        public WhatsappSender(ILogger<WhatsappSender> logger, IHttpClientFactory clientFactory,
            IOptions<WhatsappConfig> whatsappConfig)
        {
            this.logger = logger;
            this.clientFactory = clientFactory;
            this.whatsappConfig = whatsappConfig;

            jsonSettings = new JsonSerializerSettings()
            {
                Converters = new List<JsonConverter>
                {
                    new StringEnumConverter()
                },
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                },
                NullValueHandling = NullValueHandling.Ignore,
            };
        }

        private HttpRequestMessage buildRequest(WhatsappMessageModel model)
        {
            // Uri(base, relative) resolves like a link. If Endpoint has no trailing slash, its
            // last path segment is replaced, so a base ending in "/api" loses "api" and the path
            // becomes "/v16.0/{PhoneNumberId}/messages".
            var url = new Uri(
                new Uri(whatsappConfig.Value.Endpoint),
                $"{GraphQLVersion}/{whatsappConfig.Value.PhoneNumberId}/messages");

            var req = new HttpRequestMessage(HttpMethod.Post, url);
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", whatsappConfig.Value.AccessToken);

            // The whole model, including the fixed messaging_product, recipient_type and type
            // values, is written as UTF-8 JSON.
            var json = JsonConvert.SerializeObject(model, jsonSettings);
            req.Content = new StringContent(json, Encoding.UTF8, "application/json");

            return req;
        }

        /// <summary>
        /// Each string becomes a text parameter in the same order. An empty list still yields a
        /// component, with an empty parameters array rather than none.
        /// </summary>
        private WhatsappComponentModel convertStringListToComponentParameters(List<string> parameters,
            WhatsappComponentTypes type)
        {
            return new WhatsappComponentModel
            {
                Type = type,
                Parameters = parameters.ConvertAll(p => (WhatsappParameterModel)new WhatsappTextParameterModel(p)),
            };
        }

        public async Task SendTemplateMessageAsync(string to, string templateName,
            List<string>? headerParameters = null,
            List<string>? bodyParameters = null,
            string? buttonUrlParameter = null,
            string? languageCode = null)
        {
            // Without languageCode the culture-based lookup is used, and that lookup can throw
            // before any request is built.
            var whatsappMessage = new WhatsappTemplateMessageModel
            {
                To = to,
                Template = new WhatsappTemplateModel()
                {
                    Name = templateName,
                    Language = new WhatsappLanguageModel
                    {
                        Code = languageCode ?? WhatsappUtil.GetCurrentLanguageCode()
                    }
                }
            };

            // Components stays null, and so is absent from the JSON, when no parameters are
            // supplied. Otherwise header, body and button components are added in that fixed
            // order.
            if (headerParameters != null || bodyParameters != null || !string.IsNullOrEmpty(buttonUrlParameter))
            {
                var componentParameters = new List<WhatsappComponentModel>();
                whatsappMessage.Template.Components = componentParameters;

                if (headerParameters != null)
                {
                    componentParameters.Add(convertStringListToComponentParameters(headerParameters,
                        WhatsappComponentTypes.header));
                }

                if (bodyParameters != null)
                {
                    componentParameters.Add(convertStringListToComponentParameters(bodyParameters,
                        WhatsappComponentTypes.body));
                }

                // An empty button string counts as absent, unlike an empty header or body list,
                // which still adds a component.
                if (!string.IsNullOrEmpty(buttonUrlParameter))
                {
                    componentParameters.Add(new WhatsappButtonComponentModel
                    {
                        Parameters = new List<WhatsappParameterModel>
                        {
                            new WhatsappTextParameterModel(buttonUrlParameter)
                        },
                    });
                }
            }

            var request = buildRequest(whatsappMessage);
            var client = clientFactory.CreateClient();

            var response = await client.SendAsync(request);

            var responseStringContent = await response.Content.ReadAsStringAsync();
            // The "<Empty>" placeholder is used only in the log and exception text; parsing uses
            // the raw string.
            var responseContent = responseStringContent.Length > 0 ? responseStringContent : "<Empty>";
            var responseStatusCode = (int)response.StatusCode;

            if (!response.IsSuccessStatusCode)
            {
                logger.LogError("Whatsapp error sending message to {0}: Status Code {1} ReasonPhrase {2} \r\nResponse: {3} for request:\r\n{4}",
                   to, responseStatusCode, response.ReasonPhrase, responseContent, response.RequestMessage?.RequestUri);
            }

            // This throws HttpRequestException after the error is logged, so a non-success reply
            // never reaches parsing.
            response.EnsureSuccessStatusCode();

            // An empty body deserializes to null, which the next check turns into an exception, as
            // it does a reply with no message entries.
            var responseBody = JsonConvert.DeserializeObject<WhatsappMessageResponse>(responseStringContent, jsonSettings);

            if (responseBody?.Messages == null || responseBody.Messages.Count < 1)
            {
                throw new Exception($"Whatsapp message could not be sent. Response was Status Code {responseStatusCode} \r\nResponse: {responseContent}");
            }

        }
    }
}
