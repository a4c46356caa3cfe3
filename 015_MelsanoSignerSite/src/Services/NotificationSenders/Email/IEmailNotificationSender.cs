/*
 * Sends one email message and returns the provider attempt data; isResend flags a repeated send,
 * and ct is optional.
 */
namespace Melsano.Signer.Site.Services.NotificationSenders.Email;

public interface IEmailNotificationSender
{
    Task<IReadOnlyList<Classes.Notifications.ProviderAttemptData>> SendAsync(Melsano.Commons.EmailSender.EmailMessage message, bool isResend, CancellationToken ct = default);
}
