/*
 * Hands out the WhatsApp sender and provider, and reports whether WhatsApp sending is enabled.
 */
using System;

namespace Melsano.Commons.Whatsapp
{
    public interface IWhatsappServicesFactory
    {
        /// <summary>
        /// Still available, but the sender should come from dependency injection instead.
        /// </summary>
        [Obsolete("IWhatsappSender should be requested via dependency injection")]
        IWhatsappSender GetSender();

        IWhatsappServiceProvider GetProvider();

        bool IsWhatsappEnabled();
    }
}
