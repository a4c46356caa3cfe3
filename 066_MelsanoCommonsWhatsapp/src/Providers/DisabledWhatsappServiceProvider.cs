/*
 * Provider used when sending is switched off: every send is logged as a warning and then fails
 * with WhatsappDisabledException, so nothing is delivered.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Commons.Whatsapp.Models;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.Whatsapp.Providers;

internal class DisabledWhatsappServiceProvider : IWhatsappServiceProvider
{
	private readonly ILogger<DisabledWhatsappServiceProvider> logger;

	public DisabledWhatsappServiceProvider(ILogger<DisabledWhatsappServiceProvider> logger)
	{
		this.logger = logger;
	}

	public Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName, List<string>? headerParameters = null, List<string>? bodyParameters = null, string? buttonUrlParameter = null, string? languageCode = null)
	{
		logger.LogWarning("Whatsapp message delivery triggered to " + to + ", but Whatsapp sending is disabled");
		throw new WhatsappDisabledException();
	}

	/// <summary>
	/// default for bool? is null, so this provider reports neither true nor false for whether it is
	/// configured.
	/// </summary>
	public bool? IsConfigured()
	{
		return default;
	}
}
