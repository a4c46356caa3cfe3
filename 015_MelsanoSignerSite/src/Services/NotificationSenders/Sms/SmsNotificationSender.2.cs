using Melsano.Commons.SmsSender;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Api.Notifications.Providers;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.NotificationSenders.Sms;

/// <summary>
///     Sends SMS via the SMS commons library.
///     Implements <see cref="ISmsNotificationSender"/> for the public sending contract
///     and <see cref="BaseNotificationSender{ISmsSender}"/> for shared provider-chain logic.
/// </summary>
public class SmsNotificationSender : BaseNotificationSender<ISmsSender>, ISmsNotificationSender
{
    private readonly ISmsSenderFactory _factory;
    private readonly ISmsSender _defaultSender;

    protected override NotificationChannel Channel
    {
        get { return NotificationChannel.Sms; }
    }

    /// <summary>
    /// Senders from the factory are owned and disposed with this object; the injected default one
    /// is shared and never disposed here.
    /// </summary>
    protected override (ISmsSender sender, bool isOwned) CreateSender(string senderName)
    {
        // "Default" is the well-known name for the injected DI-singleton sender.
        // It is NOT a configurable provider provider — excluded from the enabled-provider chain.
        // All real providers are named sender keys and are managed by the factory.
        if (senderName == "Default")
            return (_defaultSender, false);

        return (_factory.CreateSender(senderName), true);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="getEnabledProviderKeysAsync"></param>
    /// <param name="factory"></param>
    /// <param name="defaultSender"></param>
    /// <param name="logger"></param>
    /// <param name="timeService"></param>
    public SmsNotificationSender(
        Func<NotificationChannel, CancellationToken, Task<List<string>>> getEnabledProviderKeysAsync,
        ISmsSenderFactory factory,
        ISmsSender defaultSender,
        ILogger<SmsNotificationSender> logger,
        ITimeService timeService)
        : base(getEnabledProviderKeysAsync, logger, timeService)
    {
        _factory = factory;
        _defaultSender = defaultSender;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<ProviderAttemptData>> SendMessageAsync(SmsMessage message, bool isResend, CancellationToken ct = default)
    {
        // A null result is recorded as success with an empty message id.
        return IterateSendersAsync(async (sender, token) =>
        {
            var result = await sender.SendMessageAsync(message, token);
            return result?.MessageId ?? string.Empty;
        }, isResend,ct);
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<ProviderAttemptData>> SendTokenAsync(SmsTokenMessage message, bool isResend, CancellationToken ct = default)
    {
        // Token messages use the same provider chain and resend rotation as plain messages.
        return IterateSendersAsync(async (sender, token) =>
        {
            var result = await sender.SendTokenAsync(message, token);
            return result?.MessageId ?? string.Empty;
        }, isResend, ct);
    }
}
