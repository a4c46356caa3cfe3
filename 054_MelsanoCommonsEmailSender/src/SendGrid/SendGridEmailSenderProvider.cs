/*
 * Sends one e-mail through the SendGrid client library and plugs that sender into the e-mail
 * builder. AddSendGrid binds the default options and registers SendGridEmailSenderProviderFactory
 * under the type "SendGrid". The factory gives each provider its options and a logger. SendAsync
 * then turns an EmailMessage into a SendGrid mail, posts it, and maps the reply to an
 * EmailSendResult.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace Melsano.Commons.EmailSender.SendGrid {
    public class SendGridEmailSenderOptions {
        /// <summary>
        /// SendAsync splits this into a host and an API version, so the path of any base URL
        /// becomes the version segment.
        /// </summary>
        public string Endpoint { get; set; } = "https://api.sendgrid.com/v3/";
        public string ApiKey { get; set; }
        public string SenderAddress { get; set; }
    }

    /// <summary>
    /// Sends through the SendGrid Web API (v3 mail/send).
    /// </summary>
    internal class SendGridEmailSenderProvider : IEmailSenderProvider {
        public const string ProviderType = "SendGrid";

        private readonly SendGridEmailSenderOptions options;
        private readonly ILogger<SendGridEmailSenderProvider> logger;

        public SendGridEmailSenderProvider(SendGridEmailSenderOptions options, ILogger<SendGridEmailSenderProvider> logger) {
            this.options = options;
            this.logger = logger;
        }

        public string Type => ProviderType;

        /// <summary>
        /// A new client is built from the current options on every call. A refused request is
        /// logged with the reply body and then thrown, so callers get an exception rather than a
        /// failed result.
        /// </summary>
        public async Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken) {
            var endpoint = new Uri(options.Endpoint);
            // The authority part becomes the host, and the path without its slashes becomes the
            // version: a path of "/v3/" gives version "v3".
            var client = new SendGridClient(options.ApiKey, endpoint.GetLeftPart(UriPartial.Authority), version: endpoint.AbsolutePath.Trim('/'));
            // Exactly one body is filled: HTML goes in the HTML slot, plain text in the plain
            // slot, and the other is left null. The sender address always comes from the options;
            // only its display name comes from the message.
            var mail = MailHelper.CreateSingleEmail(
                new global::SendGrid.Helpers.Mail.EmailAddress(options.SenderAddress, message.SenderName),
                new global::SendGrid.Helpers.Mail.EmailAddress(message.To.Email, message.To.Name),
                message.Subject,
                message.IsBodyHtml ? null : message.Body,
                message.IsBodyHtml ? message.Body : null);
            var replyTos = message.GetAllReplyToAddresses();
            // When there are no reply-to addresses, ReplyTos is left untouched.
            if (replyTos.Any()) {
                mail.ReplyTos = replyTos.Select(a => new global::SendGrid.Helpers.Mail.EmailAddress(a)).ToList();
            }
            // A null attachment list counts as empty, and each attachment's content array is sent
            // as Base64.
            foreach (var attachment in message.Attachments ?? Enumerable.Empty<EmailAttachment>()) {
                mail.AddAttachment(attachment.FileName, Convert.ToBase64String(attachment.Content), attachment.ContentType);
            }
            var response = await client.SendEmailAsync(mail, cancellationToken);
            if (!response.IsSuccessStatusCode) {
                var body = await response.Body.ReadAsStringAsync(cancellationToken);
                logger.LogError("SendGrid refused the message with status {StatusCode}: {Body}", response.StatusCode, body);
                throw new Exception($"SendGrid refused the message with status code {(int)response.StatusCode}");
            }
            // The message id is the first X-Message-Id header value, or null when the reply has no
            // such header.
            return new EmailSendResult(response.Headers.TryGetValues("X-Message-Id", out var ids) ? ids.FirstOrDefault() : null);
        }
    }

    internal class SendGridEmailSenderProviderFactory : IEmailSenderProviderFactory<SendGridEmailSenderOptions> {
        private readonly ILoggerFactory loggerFactory;

        public SendGridEmailSenderProviderFactory(ILoggerFactory loggerFactory) {
            this.loggerFactory = loggerFactory;
        }

        public IEmailSenderProvider CreateProvider(string name, SendGridEmailSenderOptions options)
            => new SendGridEmailSenderProvider(options, loggerFactory.CreateLogger<SendGridEmailSenderProvider>());
    }
}

namespace Microsoft.Extensions.DependencyInjection {
    using Melsano.Commons.EmailSender;
    using Melsano.Commons.EmailSender.SendGrid;

    public static class EmailSenderBuilderSendGridExtensions {
        /// <summary>
        /// setupAction configures only the default-named options; the provider type is registered
        /// either way.
        /// </summary>
        public static IEmailSenderBuilder AddSendGrid(this IEmailSenderBuilder builder, Action<SendGridEmailSenderOptions> setupAction = null) {
            if (setupAction != null) {
                builder.Services.Configure(setupAction);
            }
            builder.AddProviderFactory<SendGridEmailSenderOptions, SendGridEmailSenderProviderFactory>(SendGridEmailSenderProvider.ProviderType);
            return builder;
        }
    }
}
