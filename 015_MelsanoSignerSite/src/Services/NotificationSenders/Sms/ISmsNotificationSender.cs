using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.SmsSender;
using Melsano.Signer.Site.Classes.Notifications;

namespace Melsano.Signer.Site.Services.NotificationSenders.Sms;

/// <summary>
/// Sends SMS messages via the configured provider chain.
/// Callers supply the <see cref="SmsMessage"/> / <see cref="SmsTokenMessage"/> already filled with
/// recipient, text and style.
/// </summary>
public interface ISmsNotificationSender
{
    /// <summary>Plain SMS (text message).</summary>
    Task<IReadOnlyList<ProviderAttemptData>> SendMessageAsync(SmsMessage message, bool isResend, CancellationToken ct = default);

    /// <summary>Token/auth SMS (security code).</summary>
    Task<IReadOnlyList<ProviderAttemptData>> SendTokenAsync(SmsTokenMessage message, bool isResend, CancellationToken ct = default);
}
