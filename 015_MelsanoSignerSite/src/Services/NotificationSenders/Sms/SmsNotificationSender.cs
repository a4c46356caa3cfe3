/*
 * Sends SMS messages and one-time tokens through the channel's enabled providers, leaving
 * failover, per-attempt timeouts and sender caching to the base class. CreateSender asks the
 * factory for a sender per provider name, and each send method wraps the matching sender call so
 * its message id becomes the successful attempt's result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.SmsSender;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.NotificationSenders.Sms
{
    public class SmsNotificationSender : BaseNotificationSender<ISmsSender>, ISmsNotificationSender
    {
        private readonly ISmsSenderFactory factory;

        /// <summary>
        /// Providers are taken in the order of the channel's enabled entries (NotificationProviderEntryService), each attempt
        /// bounded by the configured send attempt timeout.
        /// </summary>
        public SmsNotificationSender(
            NotificationProviderEntryService notificationProviderEntryService,
            ISmsSenderFactory factory,
            ILogger<SmsNotificationSender> logger,
            ITimeService timeService,
            IOptions<NotificationProvidersConfig> notificationProvidersConfig)
            : base(notificationProviderEntryService.GetEnabledProviderNamesAsync, logger, timeService, notificationProvidersConfig.Value.SendAttemptTimeout)
        {
            this.factory = factory;
        }

        protected override NotificationChannel Channel => NotificationChannel.Sms;

        /// <summary>
        /// Called by the base cache once per provider name; because every sender is marked owned,
        /// the base disposes it at Dispose, or retires it when a timeout evicts it.
        /// </summary>
        protected override (ISmsSender sender, bool owned) CreateSender(string senderName)
        {
            // "Default" resolves to the registry default configuration, otherwise a
            // named configuration is looked up; both build a new, locally owned instance
            var sender = senderName == "Default"
                ? this.factory.CreateSender()
                : this.factory.CreateSender(senderName);

            return (sender, true);
        }

        public Task<IReadOnlyList<ProviderAttemptData>> SendMessageAsync(SmsMessage message, bool isResend, CancellationToken ct = default)
            => IterateSendersAsync(async (sender, token) =>
            {
                var result = await sender.SendMessageAsync(message, token);

                // A null result or a null message id is recorded as an empty string, so a
                // successful attempt never carries null.
                return result?.MessageId ?? string.Empty;
            }, isResend, ct);

        /// <summary>
        /// Follows the same provider loop as SendMessageAsync; when isResend is true, the first
        /// enabled provider moves to the end of the order.
        /// </summary>
        public Task<IReadOnlyList<ProviderAttemptData>> SendTokenAsync(SmsTokenMessage message, bool isResend, CancellationToken ct = default)
            => IterateSendersAsync(async (sender, token) =>
            {
                var result = await sender.SendTokenAsync(message, token);

                return result?.MessageId ?? string.Empty;
            }, isResend, ct);
    }
}
