/*
 * Creates and reads unsubscribe tickets and inserts unsubscribe links into email content. A ticket
 * is the recipient plus a creation timestamp, serialized as JSON and encrypted with a data
 * protector bound to this type's full name. The result is then Base64 encoded and Base64Url
 * encoded, and DecodeTicket undoes these steps in reverse order. AddUnsubscribeUrl replaces a
 * placeholder token in the content with link HTML built from such a ticket.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Melsano.Signer.Site.Services
{
	public class UnsubscribeService
	{
		readonly IDataProtector dataProtector;
		readonly IOptions<AppEmailConfig> emailConfig;
		readonly IOptions<GeneralConfig> generalConfig;
		readonly CustomLocalizerService customLocalizerService;
		private readonly MailFormatter mailFormatter;

		public UnsubscribeService(
			IOptions<AppEmailConfig> emailConfig,
			IOptions<GeneralConfig> generalConfig,
			CustomLocalizerService customLocalizerService,
			IDataProtectionProvider dataProtectionProvider,
			MailFormatter mailFormatter)
		{
			this.emailConfig = emailConfig;
			this.generalConfig = generalConfig;
			this.customLocalizerService = customLocalizerService;
			this.mailFormatter = mailFormatter;
			// The purpose string ties tickets to this protector, so data protected under any other
			// purpose cannot be unprotected here.
			this.dataProtector = dataProtectionProvider.CreateProtector(typeof(UnsubscribeService).FullName);
		}

		public string GenerateEncodedTicket(string recipient)
		{
			var json = JsonConvert.SerializeObject(new UnsubscribeJson(recipient));
			var protectByte = this.dataProtector.Protect(Encoding.UTF8.GetBytes(json));
			var protectedString = Convert.ToBase64String(protectByte);
			// The Base64 text is Base64Url encoded a second time so the ticket has no '+', '/' or
			// '=' when placed in the query string.
			return Base64UrlEncoder.Encode(protectedString);
		}

		public UnsubscribeJson DecodeTicket(string ticket)
		{
			var protectedString = Base64UrlEncoder.Decode(ticket);
			var protectByte = Convert.FromBase64String(protectedString);
			// Unprotect throws if the ticket was altered or was protected under other keys or
			// another purpose.
			var unprotected = this.dataProtector.Unprotect(protectByte);
			return JsonConvert.DeserializeObject<UnsubscribeJson>(Encoding.UTF8.GetString(unprotected));
		}

		private string getUnsubscribeUrl(string recipient)
		{
			if (!this.emailConfig.Value.EnableUnsubscribe)
				return string.Empty;

			// The relative part starts with '/', so it replaces any path already in SiteUrl
			// instead of being appended to it.
			var url = new Uri(new Uri(this.generalConfig.Value.SiteUrl), "/unsubscribe?t=" + this.GenerateEncodedTicket(recipient));
			return this.mailFormatter.BuildUnsubscribeHtml(url.AbsoluteUri, this.customLocalizerService.GetOrDefault(CustomLocalizers.Unsubscribe, "Unsubscribe"));
		}

		public string AddUnsubscribeUrl(string content, string recipient)
		{
			// When unsubscribe is disabled, the placeholder is replaced with an empty string and
			// so disappears; null content returns null.
			return content?.Replace("[[#unsubscribe#]]", this.getUnsubscribeUrl(recipient));
		}
	}

	public class UnsubscribeJson
	{
		[JsonProperty("r")]
		public string Recipient { get; set; }

		[JsonProperty("t")]
		public DateTimeOffset Timestamp { get; set; }

		/// <summary>
		/// The parameterless constructor lets the JSON deserializer create instances in
		/// DecodeTicket.
		/// </summary>
		public UnsubscribeJson()
		{ }

		public UnsubscribeJson(string recipient)
		{
			this.Recipient = recipient;
			this.Timestamp = DateTimeOffset.Now;
		}
	}
}
