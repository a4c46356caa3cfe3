using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.EmailSender;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.NotificationSenders.Email
{
    /// <summary>
    /// E-mail channel: every sender built here is owned, so eviction and Dispose dispose it.
    /// </summary>
    public class EmailNotificationSender : BaseNotificationSender<IEmailSender>, IEmailNotificationSender
    {
        private readonly IEmailSenderFactory factory;

        /// <summary>
        /// Providers are taken in the order of the channel's enabled entries (NotificationProviderEntryService), each attempt
        /// bounded by the configured send attempt timeout.
        /// </summary>
        public EmailNotificationSender(
            NotificationProviderEntryService notificationProviderEntryService,
            IEmailSenderFactory factory,
            ILogger<EmailNotificationSender> logger,
            ITimeService timeService,
            IOptions<NotificationProvidersConfig> notificationProvidersConfig)
            : base(notificationProviderEntryService.GetEnabledProviderNamesAsync, logger, timeService, notificationProvidersConfig.Value.SendAttemptTimeout)
        {
            this.factory = factory;
        }

        protected override NotificationChannel Channel => NotificationChannel.Email;

        protected override (IEmailSender sender, bool owned) CreateSender(string senderName)
        {
            // "Default" resolves to the registry default configuration, otherwise a
            // named configuration is looked up; both build a new, locally owned instance
            var sender = senderName == "Default"
                ? this.factory.CreateEmailSender()
                : this.factory.CreateEmailSender(senderName);

            return (sender, true);
        }

        public Task<IReadOnlyList<ProviderAttemptData>> SendAsync(EmailMessage message, bool isResend, CancellationToken ct = default)
            => IterateSendersAsync(async (sender, token) =>
            {
                var result = await sender.SendAsync(message, token);

                // A missing result or MessageId is still a success, recorded as an empty string.
                return result != null && result.MessageId != null ? result.MessageId : string.Empty;
            }, isResend, ct);
    }
}
