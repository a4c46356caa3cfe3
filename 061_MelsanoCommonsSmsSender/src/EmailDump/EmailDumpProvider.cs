/*
 * Stands in for an SMS gateway by mailing each SMS or token to one configured address through the
 * e-mail sender services. AddEmailDump registers EmailDumpProviderFactory under "EmailDump", and
 * the factory hands every provider the shared IEmailSenderFactory. Each send creates a named
 * e-mail sender, mails a subject and body that describe the SMS, and returns the e-mail's message
 * id as the SMS result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.EmailSender;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender.EmailDump
{
    public class EmailDumpOptions
    {
        /// <summary>
        /// Where every SMS goes, as an e-mail.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The e-mail service to send with (null: the default one).
        /// </summary>
        public string EmailSenderName { get; set; }
    }

    /// <summary>
    /// Sends no SMS: mails each message to a fixed address instead (for test installations).
    /// </summary>
    internal class EmailDumpProvider : ISmsSenderProvider
    {
        public const string ProviderType = "EmailDump";

        private readonly EmailDumpOptions options;
        private readonly IEmailSenderFactory emailSenderFactory;

        public EmailDumpProvider(EmailDumpOptions options, IEmailSenderFactory emailSenderFactory)
        {
            this.options = options;
            this.emailSenderFactory = emailSenderFactory;
        }

        public string Type => ProviderType;
        /// <summary>
        /// Every number and both kinds of message are accepted, since nothing is ever sent to a
        /// phone.
        /// </summary>
        public bool CanSendMessages => true;
        public bool CanSendTokens => true;
        public bool CanSendTo(string number) => true;

        public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken)
            => dumpAsync(SmsSendType.Message, $"SMS to {message.To}", message.Body, cancellationToken);

        /// <summary>
        /// The body lists the token, the template name and the template on separate lines, e.g.
        /// "Token: 1234", then "Template name: login", then the template text as configured. The
        /// template is not filled in with the token.
        /// </summary>
        public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken)
            => dumpAsync(SmsSendType.Token, $"SMS token to {message.To}", $"Token: {message.Token}\nTemplate name: {message.TemplateName}\nTemplate: {message.Template}", cancellationToken);

        /// <summary>
        /// Both send paths use this method; type only marks the kind of message in the returned
        /// result.
        /// </summary>
        private async Task<SmsSendResult> dumpAsync(SmsSendType type, string subject, string body, CancellationToken cancellationToken)
        {
            // The address is checked on every send rather than at construction, so a missing
            // address surfaces only when the first message goes out.
            if (string.IsNullOrEmpty(options.EmailAddress))
                throw new InvalidOperationException("The EmailAddress field is empty");
            // A null EmailSenderName selects the default-named e-mail service. The sender is
            // disposed as soon as this send completes.
            using var emailSender = emailSenderFactory.CreateEmailSender(options.EmailSenderName ?? Options.DefaultName);
            var result = await emailSender.SendAsync(new EmailMessage(options.EmailAddress, subject, body, false), cancellationToken);
            // The e-mail's MessageId becomes the SMS id.
            return new SmsSendResult(type, result.MessageId);
        }

        public void Dispose() { }
    }

    internal class EmailDumpProviderFactory : ISmsSenderProviderFactory<EmailDumpOptions>
    {
        private readonly IEmailSenderFactory emailSenderFactory;

        public EmailDumpProviderFactory(IEmailSenderFactory emailSenderFactory) => this.emailSenderFactory = emailSenderFactory;

        public ISmsSenderProvider CreateProvider(string name, EmailDumpOptions options) => new EmailDumpProvider(options, emailSenderFactory);
    }

    public static class SmsSenderBuilderEmailDumpExtensions
    {
        /// <summary>
        /// Needs the e-mail services (AddEmailSender) registered too.
        /// </summary>
        public static ISmsSenderBuilder AddEmailDump(this ISmsSenderBuilder builder, Action<EmailDumpOptions> setupAction = null)
        {
            // setupAction configures only the default-named options.
            if (setupAction != null)
                builder.Services.Configure(setupAction);
            return builder.AddProviderFactory<EmailDumpOptions, EmailDumpProviderFactory>(EmailDumpProvider.ProviderType);
        }
    }
}
