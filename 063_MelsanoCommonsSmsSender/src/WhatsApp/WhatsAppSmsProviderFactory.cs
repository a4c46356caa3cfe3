/*
 * Builds WhatsApp SMS providers. Each CreateProvider call makes a new WhatsAppSmsProvider from the
 * given options, the WhatsApp sender held by this factory and a newly created logger. The name
 * argument is not used.
 */
using Melsano.Commons.Whatsapp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.SmsSender.WhatsApp
{
    internal class WhatsAppSmsProviderFactory: ISmsSenderProviderFactory<WhatsAppSmsOptions>
    {
        private readonly IWhatsappSender whatsAppSender;
        private readonly ILoggerFactory loggerFactory;

        public WhatsAppSmsProviderFactory(
            IWhatsappSender whatsAppSender,
            ILoggerFactory loggerFactory)
        {
            this.whatsAppSender = whatsAppSender;
            this.loggerFactory = loggerFactory;
        }

        public ISmsSenderProvider CreateProvider(string name, WhatsAppSmsOptions options)
        {
            // The logger is created per provider from the injected ILoggerFactory, with the
            // provider type as its category.
            var logger = loggerFactory.CreateLogger<WhatsAppSmsProvider>();
            return new WhatsAppSmsProvider(options, whatsAppSender, logger);
        }
    }
}
