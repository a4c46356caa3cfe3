using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Notification sent to one recipient, with a status that is either persisted or derived from
/// blocking and the send date.
/// </summary>
public class Notification 
{
    public Guid Id { get; set; }

    #region Data

    /// <summary>
    /// The delivery status of the notification. 
    /// </summary>
    /// <remarks>
    /// Notifications can never be deleted.
    /// Notifications can't be edited, except for its status <see cref="Status"/>. If content or any other property should be changed, the notification must be cancelled and a new one must be created.
    /// PLANNED_TO_SEND => SENT or CANCELLED
    /// SENT => can be forwarded (a new notification can be created with NotificationType <see cref="Api.NotificationType.ForwardedDocument" /> to emulate forwarding).
    /// </remarks>
    [NotMapped]
    public NotificationStatus? PersistedStatus { get; set;}

    /// <summary>
    /// The delivery status of the notification. 
    /// </summary>
    /// <remarks>
    /// Notifications can never be deleted.
    /// Notifications can't be edited, except for its status <see cref="Status"/>. If content or any other property should be changed, the notification must be cancelled and a new one must be created.
    /// CREATED => PLANNED_TO_SEND
    /// PLANNED_TO_SEND => SENT or CANCELLED
    /// SENT => can be forwarded (a new notification can be created with NotificationType <see cref="Api.NotificationType.ForwardedDocument" /> to emulate forwarding).
    /// This property reads the persisted status, calculates if it is blocked or not and returns the appropriate status.
    /// </remarks>
    [NotMapped]
    public NotificationStatus Status { get => PersistedStatus ?? (ShouldBeBlocked ? NotificationStatus.Blocked : (SendDate.HasValue ? NotificationStatus.Sent : NotificationStatus.PlannedToSend)); set=> PersistedStatus=value;}
    /// <summary>
    /// The code of the persisted delivery status of the notification.
    /// </summary>
    [MaxLength(3)]
    public string StatusCode {
        // Only PersistedStatus is saved; a derived Status is never written unless it is assigned
        // through Status.
        get => PersistedStatus.HasValue ? EnumEncoding.GetCode(PersistedStatus.Value) : null;
        // A null code leaves PersistedStatus empty, so Status falls back to the derived value.
        set => PersistedStatus = value == null ? null : EnumEncoding.GetValue<NotificationStatus>(value);
    }

    /// <summary>
    /// Date and Time of the last status change of the notification.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? StatusUpdateDate { get; set; }

    /// <summary>
    /// Date and Time of the last status change of the notification in UTC.
    /// </summary>
    public DateTime? StatusUpdateDateUtc
    {
        get => StatusUpdateDate?.UtcDateTime;
        // Null stays null; any other value is read as UTC with a zero offset.
        set => StatusUpdateDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }

    /// <summary>
    /// The type of notification (email, sms...)
    /// </summary>
    [Required]
    public NotificationType Type { get; set; }

    /// <summary>
    /// Defines which recipient field below is being used for delivery of this notification.
    /// </summary>
    [Required]
    public RecipientType RecipientType { get; set; }

    /// <summary>
    /// Address for delivery.
    /// </summary>
    [Required]
    public string Recipient { get; set; }

    /// <summary>
    /// Email subject (if this notification was delivered as an email)
    /// </summary>
    public string Subject { get; set; }

    /// <summary>
    /// Notification content
    /// </summary>
    /// <remarks>
    /// As of version 1.61, content is now saved in BlobStorage to save space in database.
    /// NotificationRepository.GetContentAsync will get the content from the correct source.
    /// </remarks>
    [Required]
    [Obsolete("As of version 1.61, content is now saved in BlobStorage to save space in database. Use NotificationRepository.GetContentAsync to retrieve content.")]
    public string Content { get; set; }

    /// <summary>
    /// If the content is HTML (else plain text).
    /// </summary>
    public bool IsContentHtml { get; set; }

    /// <summary>
    /// Custom name of the sender of a notification in case it is allowed. Only used for email notifications. Max length 300. Default <see cref="NotificationRepository.OPTION_NOTIFICATIONDEFAULTSENDERNAME"/>.
    /// </summary>
    [MaxLength(300)]
    public string SenderName { get; set; }

    /// <summary>
    /// Date of creation in the local timezone of the API server.
    /// </summary>
    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Date notification was created in UTC.
    /// </summary>
    public DateTime CreationDateUtc
    {
        // Only CreationDateUtc is persisted; CreationDate reloads as UTC with its original offset
        // lost.
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// Date notification was sent in the local timezone of the API server.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? SendDate { get; set; }

    /// <summary>
    /// Date notification was sent in UTC.
    /// </summary>
    public DateTime? SendDateUtc
    {
        get => SendDate?.UtcDateTime;
        // SendDate being set is what makes the derived Status Sent when no status is persisted, so
        // clearing it moves the notification back to PlannedToSend.
        set => SendDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }

    /// <summary>
    /// If this notification is related to a User.
    /// </summary>
    public Guid? UserId { get; set; }
    /// <summary>
    /// Navigation for UserId; both are optional.
    /// </summary>
    public User User { get; set; }

    /// <summary>
    /// If this notification is related to a Document.
    /// </summary>
    public Guid? DocumentId { get; set; }
    /// <summary>
    /// Navigation for DocumentId; both are optional.
    /// </summary>
    public Document Document { get; set; }

    /// <summary>
    /// If this notification is related to an integration entity (eg.: PaymentLink id from IduGateway)
    /// </summary>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// When receiving payload to create a Notification. 
    /// This property can be used to schedule the delivery of this notification in the creation so it is not processed until it has passed.
    /// <remarks>The ScheduleDelay is constantly added to the earlier defined CreationDateTime to make the notification delivery depend upon this time.</remarks>
    /// </summary>
    [NotMapped]
    public TimeSpan? ScheduleDelay {get; set;}

    /// <summary>
    /// Evidences that the recipient received the notification. This will be filled according to the capabilities of the provider.
    /// </summary>
    public List<NotificationEvidence> Evidences { get; set; }

    /// <summary>
    /// When the recipient read the notification: the earliest read evidence (tracking pixel or
    /// followed link) among the loaded evidences; null when none is loaded.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? ReadDateDerived => Evidences?
        .Where(e => e.Type is NotificationEvidenceTypes.Pixel or NotificationEvidenceTypes.EmailReadPixel
            or NotificationEvidenceTypes.Link or NotificationEvidenceTypes.LinkVisit)
        .Select(e => (DateTimeOffset?)e.CreationDate)
        .Min();

    /// <summary>
    /// If the notification should be blocked. Notifications are blocked when they are more than an hour old and that previously had <see cref="NotificationStatus.PlannedToSend"/>.
    /// </summary>
    [NotMapped]
    public bool ShouldBeBlocked { get => IsBlocked || PersistedStatus == NotificationStatus.Blocked;}    
    /// <summary>
    /// If the notification should be blocked. Notifications are blocked when they are more than an hour old and that previously had <see cref="NotificationStatus.PlannedToSend"/>.
    /// </summary>
    [Obsolete("IsBlocked is now stored as a NotificationStatus. IsBlocked => Status == NotificationStatus.Blocked.")]
    public bool IsBlocked { get;set;}

    /// <summary>
    /// Amount of times that the provider has tried to send this notification.
    /// </summary>
    public int RetryCount { get; set; } = 0;

    /// <summary>
    /// If there was an error the last time this notification was tried to be sent.
    /// </summary>
    /// <remarks>This should be only used for internal purposes.</remarks>
    public string LastSendError { get; set; }

    /// <summary>
    /// The name of the provider that was used to deliver this notification.
    /// </summary>
    [MaxLength(300)]
    public string ProviderName { get;set;}

    #endregion

    /// <summary>
    /// CreationDate defaults to the local current time; when loading from the database,
    /// CreationDateUtc overwrites it.
    /// </summary>
    public Notification()
    {
        CreationDate = DateTimeOffset.Now;
    }
}
