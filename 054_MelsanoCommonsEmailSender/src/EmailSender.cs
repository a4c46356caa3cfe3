/*
 * EmailSenderFactory looks up the named EmailSenderOptions, picks the provider descriptor by the
 * configured Type, and wraps the new provider in an EmailSender. The sender checks each message,
 * fills in configured defaults, and passes it to the provider. EmailSenderBuilder only carries the
 * service collection and provider manager for the builder extension methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.EmailSender {
    internal class EmailSender : IEmailSender {
        private readonly IEmailSenderProvider provider;
        private readonly EmailSenderOptions options;

        public EmailSender(string name, IEmailSenderProvider provider, EmailSenderOptions options) {
            Name = name;
            this.provider = provider;
            this.options = options;
        }

        public string Name { get; }

        /// <summary>
        /// The configured SenderName and ReplyToAddress fill in for a message that has none.
        /// </summary>
        public Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default) {
            if (message == null) throw new ArgumentNullException(nameof(message));
            // A null To is rejected here as well, because the ?. yields null.
            if (string.IsNullOrEmpty(message.To?.Email)) throw new ArgumentException("The message has no recipient", nameof(message));
            // The defaults are written into the caller's message object, so they stay on it after
            // the call.
            if (string.IsNullOrEmpty(message.SenderName)) message.SenderName = options.SenderName;
            if (!message.HasReplyToAddress) message.ReplyToAddress = options.ReplyToAddress;
            return provider.SendAsync(message, cancellationToken);
        }

        /// <summary>
        /// The sender owns the provider the factory created for it and disposes it when that
        /// provider is disposable.
        /// </summary>
        public void Dispose() {
            (provider as IDisposable)?.Dispose();
        }
    }

    internal class EmailSenderFactory : IEmailSenderFactory {
        private readonly IServiceProvider serviceProvider;
        private readonly EmailSenderProviderManager providerManager;
        private readonly IOptionsMonitor<EmailSenderOptions> options;

        public EmailSenderFactory(IServiceProvider serviceProvider, EmailSenderProviderManager providerManager, IOptionsMonitor<EmailSenderOptions> options) {
            this.serviceProvider = serviceProvider;
            this.providerManager = providerManager;
            this.options = options;
        }

        public IEmailSender CreateEmailSender() => CreateEmailSender(Options.DefaultName);

        public IEmailSender CreateEmailSender(string name) {
            // Reads the options bound for this name, so each name can use a different provider and
            // settings.
            var senderOptions = options.Get(name);
            // Without a Type there is no provider to choose, so creation fails before any provider
            // is built.
            if (string.IsNullOrEmpty(senderOptions.Type)) {
                throw new InvalidOperationException($"No provider type configured for email sender '{name}'");
            }
            // Each call builds a new provider.
            var provider = providerManager.GetProviderDescriptor(senderOptions.Type).CreateProvider(serviceProvider, name);
            // Each call returns a new sender, which the caller disposes.
            return new EmailSender(name, provider, senderOptions);
        }
    }

    internal class EmailSenderBuilder : IEmailSenderBuilder {
        public EmailSenderBuilder(IServiceCollection services, EmailSenderProviderManager providerManager) {
            Services = services;
            ProviderManager = providerManager;
        }

        public IServiceCollection Services { get; }
        public EmailSenderProviderManager ProviderManager { get; }
    }
}
