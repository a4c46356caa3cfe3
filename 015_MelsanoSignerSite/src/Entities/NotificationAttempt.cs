using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// One try at delivering a notification through a channel and provider, kept with its outcome.
/// </summary>
public class NotificationAttempt
{
    public Guid Id { get; set; }

    public Guid NotificationId { get; set; }
    public Notification Notification { get; set; }

    /// <summary>
    /// The date in the local timezone of the API server when this notification was tried to be sent.
    /// </summary>
    [NotMapped]
    public DateTimeOffset AttemptDate { get; set; }

    /// <summary>
    /// The date when this notification was tried to be sent in UTC.
    /// </summary>
    public DateTime AttemptDateUtc
    {
        // Only AttemptDateUtc is persisted; AttemptDate reloads as UTC.
        get => AttemptDate.UtcDateTime;
        set => AttemptDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// If this attempt was successful.
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// The channel this attempt was sent through.
    /// </summary>
    [NotMapped]
    public NotificationChannel Channel { get; set; }
    /// <summary>
    /// The code for the channel this attempt was sent through.
    /// </summary>
    [Required]
    [MaxLength(3)]
    public string ChannelCode
    {
        // Only ChannelCode is persisted; an unknown stored code fails when Channel is rebuilt.
        get => EnumEncoding.GetCode(Channel);
        set => Channel = EnumEncoding.GetValue<NotificationChannel>(value);
    }

    /// <summary>
    /// The provider that was used to send this attempt. If ChannelCode is EML, it is possible that ProviderName contains a channel that was not sent. For example, ProviderName could be SMS and ErrorMessage could contain the reason no SMSs were sent because we are waiting for an EML to be delivered or not successful (NS1) before SMS can be used.
    /// </summary>
    [MaxLength(300)]
    public string ProviderName { get; set; }

    /// <summary>
    /// An Id specific to this attempt sent by the provider (eg.: email SendGridMessageId).
    /// </summary>
    [MaxLength(300)]
    public string MessageId { get; set; }

    /// <summary>
    /// The error message that the provider returned.
    /// </summary>
    [MaxLength(2000)]
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Why a failed attempt failed (authentication with the provider or other); null on success.
    /// </summary>
    [NotMapped]
    public NotificationFailureKind? FailureKind { get; set; }

    [MaxLength(3)]
    public string FailureKindCode
    {
        get => FailureKind.HasValue ? EnumEncoding.GetCode(FailureKind.Value) : null;
        set => FailureKind = value != null ? EnumEncoding.GetValue<NotificationFailureKind>(value) : null;
    }
}
