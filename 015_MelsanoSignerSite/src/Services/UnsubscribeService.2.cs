namespace Melsano.Signer.Site.Services;

using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Text;

/// <summary>
/// Creates and manages unsubscribe tickets.
/// </summary>
public class UnsubscribeService {
	private readonly IDataProtector dataProtector;
	private readonly IOptions<AppEmailConfig> emailConfig;
	private readonly IOptions<GeneralConfig> generalConfig;
	private readonly CustomLocalizerService customLocalizerService;
	private readonly MailFormatter mailFormatter;

	/// <summary>
	/// Creates a new instance of <see cref="UnsubscribeService"/>
	/// </summary>
	public UnsubscribeService(IOptions<AppEmailConfig> emailConfig,
		IOptions<GeneralConfig> generalConfig,
		CustomLocalizerService customLocalizerService,
		IDataProtectionProvider dataProtectionProvider,
		MailFormatter mailFormatter) {
		this.emailConfig = emailConfig;
		this.generalConfig = generalConfig;
		this.customLocalizerService = customLocalizerService;
		this.mailFormatter = mailFormatter;
		// The purpose string ties tickets to this type's full name; renaming or moving the class
		// makes earlier tickets unreadable.
		dataProtector = dataProtectionProvider.CreateProtector(typeof(UnsubscribeService).FullName!);
	}

	/// <summary>
	/// Generates a ticket using <see cref="JsonConvert"/> serializer and encoded using <see cref="Base64UrlEncoder"/> encoder.
	/// </summary>
	/// <param name="recipient"></param>
	/// <returns></returns>
	public string GenerateEncodedTicket(string recipient) {
		string json = JsonConvert.SerializeObject(new UnsubscribeJson(recipient));
		// The protected bytes are Base64 encoded and then Base64Url encoded again, so the link
		// holds a double encoding; DecodeTicket must undo both in reverse order.
		string encrypted = Convert.ToBase64String(dataProtector.Protect(Encoding.UTF8.GetBytes(json)));
		return Base64UrlEncoder.Encode(encrypted);
	}

	/// <summary>
	/// Given a ticket encoded with <see cref="Base64UrlEncoder"/> encoder, decodes it using <see cref="JsonConvert"/> serializer.
	/// </summary>
	/// <param name="ticket"></param>
	/// <returns></returns>
	public UnsubscribeJson? DecodeTicket(string ticket) {
		string decrypted = Base64UrlEncoder.Decode(ticket);
		// Unprotect throws on a ticket that was altered or protected under other keys or purpose,
		// so callers get an exception rather than null for bad input.
		byte[] json = dataProtector.Unprotect(Convert.FromBase64String(decrypted));
		return JsonConvert.DeserializeObject<UnsubscribeJson>(Encoding.UTF8.GetString(json));
	}

	/// <summary>
	/// Gets the unsubscribe url for a recipient.
	/// </summary>
	/// <param name="recipient"></param>
	private string? getUnsubscribeUrl(string recipient) {
		AppEmailConfig config = emailConfig.Value;

		if (!config.EnableUnsubscribe) {
			// With unsubscribe turned off the placeholder is replaced by an empty string, so it
			// never shows in mail.
			return string.Empty;
		}

		// A path starting with a slash replaces any path in SiteUrl, so the link always lands at
		// the site root.
		Uri uri = new Uri(new Uri(generalConfig.Value.SiteUrl!), "/unsubscribe?t=" + GenerateEncodedTicket(recipient));
		return mailFormatter.BuildUnsubscribeHtml(uri.AbsoluteUri, customLocalizerService.GetOrDefault(CustomLocalizers.UnsubscribeCustomLocalizer, "Unsubscribe"));
	}

	/// <summary>
	/// Replaces the [[#unsubscribe#]] in the content given by the unsubscribe url for the given recipient.
	/// </summary>
	/// <param name="recipient"></param>
	/// <param name="content"></param>
	public string? AddUnsubscribeUrl(string? content, string recipient) {
		// Null content stays null; every placeholder occurrence gets the same link, built once per
		// call.
		return content?.Replace("[[#unsubscribe#]]", getUnsubscribeUrl(recipient));
	}
}

/// <summary>
/// Utility class that is serialized and used as a ticket.
/// </summary>
public class UnsubscribeJson {
	/// <summary>
	/// Gets the recipient.
	/// </summary>
	[JsonProperty("r")]
	public string Recipient { get; set; }

	/// <summary>
	/// Timestamp indicates when ticket was created.
	/// </summary>
	[JsonProperty("t")]
	public DateTimeOffset Timestamp { get; set; }

	/// <summary>
	/// Needed empty constructor for deserialization.
	/// </summary>
	public UnsubscribeJson() {
	}
	/// <summary>
	/// Constructor used to serialize an instance.
	/// </summary>
	/// <param name="recipient"></param>
	public UnsubscribeJson(string recipient) {
		Recipient = recipient;
		// Local time with offset is stored; nothing shown here checks its age when decoding.
		Timestamp = DateTimeOffset.Now;
	}
}
