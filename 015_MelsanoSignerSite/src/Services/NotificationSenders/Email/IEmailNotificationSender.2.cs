/*
 * Sends an email message, flagged as a resend or not, and returns the data of each provider
 * attempt made.
 */
using Melsano.Commons.EmailSender;
using Melsano.Signer.Site.Classes.Notifications;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.NotificationSenders.Email;

public interface IEmailNotificationSender
{
    Task<IReadOnlyList<ProviderAttemptData>> SendAsync(EmailMessage message, bool isResend, CancellationToken ct = default);
}
