using Melsano.Commons.EmailSender;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Api.Notifications.Providers;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.NotificationSenders.Email;

/// <summary>
///     Sends email via the Email commons library.
///     Implements <see cref="IEmailNotificationSender"/> for the public sending contract
///     and <see cref="BaseNotificationSender{IEmailSender}"/> for shared provider-chain logic.
/// </summary>
public class EmailNotificationSender : BaseNotificationSender<IEmailSender>, IEmailNotificationSender
{
    private readonly IEmailSenderFactory _factory;
    private readonly IEmailSender _defaultSender;

    protected override NotificationChannel Channel
    {
        get { return NotificationChannel.Email; }
    }

    /// <summary>
    /// Factory-made senders are owned and disposed by the base class; the injected default sender
    /// is not.
    /// </summary>
    protected override (IEmailSender sender, bool isOwned) CreateSender(string senderName)
    {
        // "Default" is the well-known name for the injected DI-singleton sender.
        // It is NOT a configurable provider provider — excluded from the enabled-provider chain.
        // All real providers are named sender keys and are managed by the factory.
        if (senderName == "Default")
            return (_defaultSender, false);

        return (_factory.CreateEmailSender(senderName), true);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="getEnabledProviderNamesAsync"></param>
    /// <param name="factory"></param>
    /// <param name="defaultSender"></param>
    /// <param name="logger"></param>
    /// <param name="timeService"></param>
    public EmailNotificationSender(
        Func<NotificationChannel, CancellationToken, Task<List<string>>> getEnabledProviderNamesAsync,
        IEmailSenderFactory factory,
        IEmailSender defaultSender,
        ILogger<EmailNotificationSender> logger,
        ITimeService timeService)
        : base(getEnabledProviderNamesAsync, logger, timeService)
    {
        _factory = factory;
        _defaultSender = defaultSender;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<ProviderAttemptData>> SendAsync(EmailMessage message, bool isResend, CancellationToken ct = default)
    {
        // A null result from the provider still counts as delivered, with an empty message id.
        return IterateSendersAsync(async (sender, token) =>
        {
            var result = await sender.SendAsync(message, token);
            return result?.MessageId ?? string.Empty;
        }, isResend, ct);
    }
}
