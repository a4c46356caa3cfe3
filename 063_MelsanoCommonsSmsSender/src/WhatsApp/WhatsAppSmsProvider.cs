/*
 * Sends one-time tokens as WhatsApp template messages; plain SMS messages are not supported.
 * SendTokenAsync turns the recipient into an international number, picks a template name through
 * getTemplateName, and formats the token. It passes the token as the only placeholder and again as
 * a separate argument, together with the configured language code. The IDs of the returned
 * messages are joined with commas into the send result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.Whatsapp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender.WhatsApp
{
    internal class WhatsAppSmsProvider : ISmsSenderProvider
    {
        public const string ProviderType = "WhatsApp";

        private readonly WhatsAppSmsOptions options;
        private readonly IWhatsappSender whatsAppSender;
        private readonly ILogger<WhatsAppSmsProvider> logger;

        public WhatsAppSmsProvider(
            WhatsAppSmsOptions options,
            IWhatsappSender whatsAppSender,
            ILogger<WhatsAppSmsProvider> logger)
        {
            this.options = options;
            this.whatsAppSender = whatsAppSender;
            this.logger = logger;
        }

        public string Type => ProviderType;

        /// <summary>
        /// Plain messages are not offered, in line with SendMessageAsync, which always throws
        /// NotSupportedException.
        /// </summary>
        public bool CanSendMessages => false;

        public bool CanSendTokens => true;

        /// <summary>
        /// Every number is accepted, with no country or format check at this point.
        /// </summary>
        public bool CanSendTo(string number)
        {
            return true;
        }

        public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public async Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
        {
            string to = SmsSenderUtil.GetInternationalNumberWithoutPrefix(message.To);
            string templateName = getTemplateName(message);
            string token = SmsSenderUtil.FormatToken(message);
            var placeholders = new List<string> { token };
            var response = await whatsAppSender.SendTemplateMessageAsync(
                to,
                templateName,
                null,
                placeholders,
                token,
                options.LanguageCode);
            // For example, response messages with IDs a and b give "a,b", and an empty list gives
            // an empty string.
            return new SmsSendResult(SmsSendType.Whatsapp, string.Join(",", response.Messages.Select(m => m.Id)));
        }

        /// <summary>
        /// Chooses the template in a fixed order. A non-empty CatchallTemplate wins over everything
        /// else. Otherwise the message must name a template, which is renamed through
        /// TemplateMapping when an entry exists and used unchanged when it does not.
        /// </summary>
        private string getTemplateName(SmsTokenMessage message)
        {
            if (!string.IsNullOrEmpty(options.CatchallTemplate))
            {
                logger.LogDebug("Using catchall template '{TemplateName}'", options.CatchallTemplate);
                return options.CatchallTemplate;
            }

            // This is reached only when no catchall template is set, so a message without a
            // template name cannot be sent.
            if (string.IsNullOrEmpty(message.TemplateName))
            {
                throw new InvalidOperationException("The TemplateName parameter must be specified by the application on the SmsTokenMessage to allow sending tokens through WhatsApp (hint: system administrators may get around this by using a single template for all kinds of token messages using the CatchallTemplate setting)");
            }

            // The map ignores case, so "Login" and "login" find the same entry.
            if (options.TemplateMapping.TryGetValue(message.TemplateName, out var mappedTemplate))
            {
                logger.LogDebug("Using mapped template '{MappedTemplate}' for original template '{TemplateName}'", mappedTemplate, message.TemplateName);
                return mappedTemplate;
            }

            logger.LogDebug("Using unmapped template '{TemplateName}'", message.TemplateName);
            return message.TemplateName;
        }

        public void Dispose()
        {
        }
    }
}
