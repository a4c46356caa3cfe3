/*
 * Settings for notifying one participant: the recipient, the notification and recipient types, and
 * the linked flow action, rule user or observer id.
 */
using System;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

public class ParticipantNotificationConfigDto
{
    public NotificationUserDto User { get; set; }
    public ParticipantNotificationType Type { get; set; }
    public Guid? FlowActionId { get; set; }
    public Guid? RuleUserId { get; set; }
    public Guid? ObserverId { get; set; }
    public ParticipantRecipientType RecipientType { get; set; }
}
