/*
 * Builds chat template messages for notifications and serializes them to JSON. Each message starts
 * from buildMessage, which picks a template name from the notification type and adds the current
 * language code. The public methods then fill positional body parameters and a button URL
 * parameter. Serialization uses camelCase names and string enums, and omits null properties.
 * Deserialize reads JSON back with the same settings.
 */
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
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services
{
	public class WhatsappMessageSerializer
	{
		private JsonSerializerSettings jsonSettings;
		private readonly IOptions<GeneralConfig> generalConfig;
		private readonly IOptions<AppGeneralConfig> appGeneralConfig;
		private readonly IOptions<WhatsappConfig> whatsappConfig;
		private readonly SocialNameFormatter socialNameFormatter;

		public WhatsappMessageSerializer(IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appGeneralConfig, IOptions<WhatsappConfig> whatsappConfig, SocialNameFormatter socialNameFormatter)
		{
			this.socialNameFormatter = socialNameFormatter;
			this.jsonSettings = new JsonSerializerSettings()
			{
				Converters = new List<JsonConverter> {
					new StringEnumConverter(),
				},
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

		public WhatsappMessageJson Deserialize(string json)
		{
			return JsonConvert.DeserializeObject<WhatsappMessageJson>(json, this.jsonSettings);
		}

		private string serialize(WhatsappMessageJson message)
		{
			return JsonConvert.SerializeObject(message, this.jsonSettings);
		}

		private WhatsappMessageJson buildMessage(NotificationType notificationType)
		{
			var templateMapping = this.whatsappConfig.Value.TemplateMapping;

			// The template name is the enum member name in lower case, except that
			// AuthenticationCodeOnElectronicSignature becomes "authenticationcode". A
			// TemplateMapping entry keyed by that lower-case name then overrides it; for example,
			// a mapping from authenticationcode to X makes the message use X.
			string templateCode = notificationType.ToString();

			if (notificationType == NotificationType.AuthenticationCodeOnElectronicSignature) {
				templateCode = "authenticationcode";
			}

			var templateName = templateCode.ToLowerInvariant();

			if (templateMapping != null && templateMapping.TryGetValue(templateName, out var mappedName)) {
				templateName = mappedName;
			}

			return new WhatsappMessageJson() {
				TemplateName = templateName,
				LanguageCode = WhatsappUtil.GetCurrentLanguageCode()
			};
		}

		private string getSenderName(Subscription subscription)
		{
			// The subscription's own name is used only when a subscription is given, the
			// organization-name setting is on, and the subscription has no OwnerId. In every other
			// case the site name is used.
			if (subscription is not null && this.appGeneralConfig.Value.UseOrganizationNameAsNotificationsSenderName && !subscription.OwnerId.HasValue) {
				return subscription.Name;
			}

			return this.generalConfig.Value.SiteName;
		}

		public string SerializeElectronicSignatureAuthenticationCodeNotification(NotificationType notificationType, Document document, string code)
		{
			var message = this.buildMessage(notificationType);
			message.BodyParameters = new List<string>() { code };
			message.ButtonUrlParameter = code;

			return this.serialize(message);
		}

		public string SerializePendingSignature(NotificationType notificationType, string userName, Document document, string ticket)
		{
			var message = this.buildMessage(notificationType);
			// Body parameters are positional: recipient name, document name, the creator's display
			// name, then the sender name chosen by getSenderName.
			message.BodyParameters = new List<string>() { userName, document.Name, this.socialNameFormatter.GetDisplayName(document.CreatedBy), this.getSenderName(document.Subscription) };
			message.ButtonUrlParameter = ticket;

			return this.serialize(message);
		}
	}
}
