/*
 * Builds WhatsApp template messages as JSON strings and reads them back. Each public serializer
 * calls buildMessage, which picks a template name from the notification type, lowercases it, swaps
 * it through the configured TemplateMapping when there is a match, and sets the current language
 * code. The serializer then fills the body parameters and the button URL parameter. Deserialize
 * uses the same settings as serialization (camel case, string enums, nulls omitted), so stored
 * messages round-trip.
 */
namespace Melsano.Signer.Site.Services;

using Melsano.Commons.Whatsapp;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

public class WhatsappMessageSerializer {
    private JsonSerializerSettings jsonSettings;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<WhatsappConfig> whatsappConfig;
    /// <summary>
    /// Creates a new instance of <see cref="WhatsappMessageSerializer"/>.
    /// </summary>
    /// <param name="generalConfig"></param>
    public WhatsappMessageSerializer(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, IOptions<WhatsappConfig> whatsappConfig) {
        jsonSettings = new() {
            Converters = new List<JsonConverter> { new StringEnumConverter() },
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            NullValueHandling = NullValueHandling.Ignore,
        };
        this.generalConfig = generalConfig;
        this.appGeneralConfig = appGeneralConfig;
        this.whatsappConfig = whatsappConfig;
    }
    /// <summary>
    /// Deserializes a WhatsappMessageJson that was used to call WhatsApp API.
    /// </summary>
    /// <param name="json"></param>
    public WhatsappMessageJson? Deserialize(string json) {
        return JsonConvert.DeserializeObject<WhatsappMessageJson>(json, this.jsonSettings); ;
    }

    private string serialize(WhatsappMessageJson message) {
        return JsonConvert.SerializeObject(message, this.jsonSettings);
    }

    private WhatsappMessageJson buildMessage(NotificationType notificationType) {

        var mapping = whatsappConfig.Value.TemplateMapping;
        string templateType = notificationType.ToString();
        // DigitalSignatureAuthenticationCode is renamed so that it uses the authenticationcode
        // template. Every other type uses its enum name in lower case.
        if(notificationType == NotificationType.DigitalSignatureAuthenticationCode) {
            templateType = "authenticationcode";
        }
        string templateName = templateType.ToLowerInvariant();
        // The lookup uses the lowercased name, so mapping keys must be lowercase to match unless
        // the dictionary's comparer ignores case. Names with no mapping entry are used unchanged.
        if(mapping is not null && mapping.TryGetValue(templateName, out string? replacement) ) {
            templateName = replacement;
        }

        return new() {
            TemplateName = templateName,
            LanguageCode = WhatsappUtil.GetCurrentLanguageCode()
        };
    }

    private string? getSenderName(Subscription? subscription) {
        // The subscription's name is used only when a subscription exists, the option to use
        // organization names is on, and OwnerId is null. Every other case falls back to SiteName.
        if(subscription is null || !appGeneralConfig.Value.UseOrganizationNameAsNotificationsSenderName || subscription.OwnerId is not null) {
            return generalConfig.Value.SiteName;
        }

        return subscription.Name;
    }

    public string SerializeElectronicSignatureAuthenticationCodeNotification(NotificationType notificationType, Document document, string code) {
        WhatsappMessageJson message = buildMessage(notificationType);
        // The code is the single body parameter and is also used as the button URL parameter.
        message.BodyParameters = [ code ];
        message.ButtonUrlParameter = code;
        return serialize(message);
    }

    public string SerializePendingSignature(NotificationType notificationType, string userName, Document document, string ticket) {
        WhatsappMessageJson message = buildMessage(notificationType);
        // Values are listed in positional order: user name, document name, creator name, then
        // sender name.
        message.BodyParameters = [ userName, document.Name, document.CreatedBy.Name, getSenderName(document.Subscription) ];
        message.ButtonUrlParameter = ticket;
        return serialize(message);
    }
}
