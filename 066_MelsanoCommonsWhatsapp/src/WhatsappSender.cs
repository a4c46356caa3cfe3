/*
 * Sends template messages through whichever provider the factory picks and logs the outcome. Every
 * failure surfaces as a WhatsappSendException that carries the target number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Commons.Whatsapp.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.Whatsapp;

public class WhatsappSender : IWhatsappSender
{
	private readonly IOptions<WhatsappOptions> optionsAccessor;
	private readonly IWhatsappServicesFactory providerFactory;
	private readonly ILogger<WhatsappSender> logger;

	private IWhatsappServiceProvider? _provider;
	/// <summary>
	/// Resolved on first use and then kept, so a provider lookup error is thrown inside the first
	/// send, and a later change to the Type option is not picked up.
	/// </summary>
	protected IWhatsappServiceProvider Provider => _provider ??= providerFactory.GetProvider();

	public WhatsappSender(IOptions<WhatsappOptions> optionsAccessor, IWhatsappServicesFactory servicesFactory, ILogger<WhatsappSender> logger)
	{
		this.optionsAccessor = optionsAccessor;
		this.providerFactory = servicesFactory;
		this.logger = logger;
	}

	public async Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName, List<string>? headerParameters = null, List<string>? bodyParameters = null, string? buttonUrlParameter = null, string? languageCode = null)
	{
		try {
			var response = await Provider.SendTemplateMessageAsync(to, templateName, headerParameters, bodyParameters, buttonUrlParameter, languageCode);
			// Log failures, such as a response with null Messages, are swallowed so a delivered
			// message is still returned.
			try {
				logger.LogInformation("Whatsapp template {Template} sent to {Number}. Resulting ids: {Id}", templateName, to, string.Join(", ", response.Messages.Select(m => m.Id)));
			}
			catch { }
			return response;
		}
		catch (Exception ex)
		{
			try {
				logger.LogWarning("Error sending whatsapp template {Template} to {Number}", templateName, to);
			}
			catch { }
			// Send exceptions, including WhatsappBadNumberException, pass through unchanged;
			// anything else, such as WhatsappDisabledException, is wrapped with the number.
			if (ex is WhatsappSendException) {
				throw;
			}
			throw new WhatsappSendException(to, ex);
		}
	}
}
