using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.EmailSender {
    /// <summary>
    /// A configured e-mail service (the default one or a named one) with its provider.
    /// </summary>
    public interface IEmailSender : IDisposable {
        string Name { get; }
        Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
    }

    public interface IEmailSenderFactory {
        IEmailSender CreateEmailSender();
        IEmailSender CreateEmailSender(string name);
    }

    public interface IEmailSenderProvider {
        string Type { get; }
        Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken);
    }

    public interface IEmailSenderProviderFactory<TProviderOptions> {
        IEmailSenderProvider CreateProvider(string name, TProviderOptions options);
    }

    public interface IEmailSenderBuilder {
        IServiceCollection Services { get; }
        EmailSenderProviderManager ProviderManager { get; }
    }

    /// <summary>
    /// Encodes a mailbox ("name" &lt;address&gt;) for a MIME header.
    /// </summary>
    public interface IMimeAddressEncoder {
        string EncodeAddress(string address, string name);
    }

    /// <summary>
    /// Encodes a whole message as MIME, for providers that send raw messages.
    /// </summary>
    public interface IMimeMessageEncoder {
        byte[] Encode(EmailMessage message, string senderAddress);
    }
}
