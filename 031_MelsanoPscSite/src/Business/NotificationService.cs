/*
 * Delivers stored notifications either by email or as push messages, and marks each one as sent. A
 * PIN/PUK card notification is first created through the repository and then mailed with the card
 * stream attached as a PDF. A push notification is routed to the user's device through the cloud
 * messaging service, with a localized title and message. Both delivery paths first check the
 * notification's recipient type and stop early when SendDate is already set. Only after a send
 * succeeds do they stamp SendDate and save through the shared DbContext, so a repeated call on a
 * notification that was already sent delivers nothing.
 */
using System.Net.Mail;
using Melsano.Commons.BlobStorage;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using LocalizedString = Melsano.Psc.Api.LocalizedString;

namespace Melsano.Psc.Site.Business;

public class NotificationService(
    AppDbContext dbContext,
    NotificationRepository notificationRepository,
    CloudMessagingService cloudMessagingService,
    DeviceRepository deviceRepository,
    IMailSender mailSender,
    IOptions<EmailConfig> emailConfig,
    ILogger<NotificationService> logger,
    IStringLocalizer<MailFormatter> mailFormatterLocalizer)
{
    private readonly AppDbContext dbContext = dbContext;
    private readonly NotificationRepository notificationRepository = notificationRepository;
    private readonly CloudMessagingService cloudMessagingService = cloudMessagingService;
    private readonly DeviceRepository deviceRepository = deviceRepository;
    private readonly IMailSender mailSender = mailSender;
    private readonly IOptions<EmailConfig> emailConfig = emailConfig;
    private readonly ILogger<NotificationService> logger = logger;
    private readonly IStringLocalizer<MailFormatter> mailFormatterLocalizer = mailFormatterLocalizer;

    /// <summary>
    /// Stops a notification from going through the wrong channel: passing an email notification to
    /// the push path, or the reverse, throws NotSupportedException naming both types.
    /// </summary>
    private static void ensureRecipientType(Notification notification, RecipientTypes recipientType)
    {
        if (notification.RecipientType != recipientType)
        {
            throw new NotSupportedException($"Notification is meant to be sent using {notification.RecipientType} not {recipientType}");
        }
    }

    /// <summary>
    /// The notification record is created before the send. The return value is sendEmailAsync's
    /// result, so false means one of three things: the notification was already sent, email is
    /// disabled, or SMTP failed. In each of those cases this method does not set SendDate.
    /// </summary>
    public async Task<bool> HandlePinPukCardNotificationAsync(User user, Certificate certificate, PinPukCardData cardData, bool isNewVersion, Stream cardContent)
    {
        var notification = await notificationRepository.CreatePinPukCardNotificationAsync(user, certificate, cardData, isNewVersion);

        var attachments = new List<Attachment>
        {
            new(cardContent, GetPinPukCardFileName(cardData), "application/pdf")
        };
        return await sendEmailAsync(notification, attachments);
    }

    public string GetPinPukCardFileName(PinPukCardData data)
    {
        // The localized "PinPukCardFilename" resource acts as a composite format string, and the
        // formatted order number is its only argument.
        return string.Format(mailFormatterLocalizer["PinPukCardFilename"], data.FormattedOrderNumber);
    }

    /// <summary>
    /// Returns false without sending when SendDate is already set or email is disabled in
    /// configuration. It also returns false when the sender throws SmtpException, which is logged.
    /// Any other exception propagates to the caller.
    /// </summary>
    private async Task<bool> sendEmailAsync(Notification notification, List<Attachment> attachments = null)
    {
        ensureRecipientType(notification, RecipientTypes.Email);

        if (notification.SendDate.HasValue || !emailConfig.Value.Enabled)
        {
            return false;
        }
        try
        {
            await mailSender.SendAsync(notification.Recipient, notification.Subject, notification.Content, notification.IsContentHtml, attachments);
        }
        catch (SmtpException exception)
        {
            logger.LogError(EventIds.EmailNotificationFailed, exception, null);
            return false;
        }

        // SendDate is set only after a successful send, so a notification that failed earlier can
        // be passed in again and retried.
        notification.SendDate = DateTimeOffset.Now;

        await dbContext.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// The Recipient of a push notification holds the device id as a Guid, and the device is looked
    /// up together with the notification's UserId. A missing UserId or an unparseable Recipient
    /// throws rather than being skipped. An already-sent notification is only logged.
    /// </summary>
    public async Task SendPushAsync(Notification notification, CancellationToken cancellationToken = default)
    {
        ensureRecipientType(notification, RecipientTypes.Push);

        if (notification.SendDate.HasValue)
        {
            logger.LogInformation("Notification {Id} was already sent on {SendDateUtc}", notification.Id, notification.SendDateUtc);
            return;
        }
        if (!notification.UserId.HasValue)
        {
            throw new InvalidOperationException("Push notification has no UserId");
        }
        if (!Guid.TryParse(notification.Recipient, out var deviceId))
        {
            throw new InvalidOperationException("Push notification Recipient can't be parsed as Guid");
        }   

        var device = await deviceRepository.SelectUserDeviceByIdRequiredAsync(notification.UserId.Value, deviceId);
        var notificationData = new Dictionary<string, string>
        {
            { "type", notification.Type.GetCode() },
            { "entityId", notification.EntityId.ToString() },
            { "certificateId", notification.CertificateId.ToString() }
        };

        // For push notifications, Subject and Content hold JSON-serialized LocalizedString values
        // rather than the plain text or HTML that email uses.
        var title = JsonConvert.DeserializeObject<LocalizedString>(notification.Subject);
        var message = JsonConvert.DeserializeObject<LocalizedString>(notification.Content);

        await cloudMessagingService.SendAsync(device, title, message, notificationData, cancellationToken);

        // If the cloud send throws, this line is never reached, so the notification keeps no
        // SendDate and can be retried.
        notification.SendDate = DateTimeOffset.Now;
        await dbContext.SaveChangesAsync(cancellationToken);
    }
}
