/*
 * Registers WhatsApp token delivery on an SMS sender builder: an optional setup action configures
 * WhatsAppSmsOptions, then the WhatsApp provider factory is added under the name "WhatsApp".
 */
using System;
using Melsano.Commons.SmsSender.WhatsApp;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.SmsSender
{
    public static class SmsSenderBuilderWhatsAppExtensions
    {
        public static ISmsSenderBuilder AddWhatsApp(this ISmsSenderBuilder builder, Action<WhatsAppSmsOptions> setupAction = null)
        {
            // When the setup action is null, no options action is registered here, but the factory
            // is still added.
            if (setupAction != null)
            {
                builder.Services.Configure(setupAction);
            }

            builder.AddProviderFactory<WhatsAppSmsOptions, WhatsAppSmsProviderFactory>("WhatsApp");
            return builder;
        }
    }
}
