/*
 * One notification item: the document, the notification and recipient types, and the linked flow
 * action, rule user or observer id.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

public class ParticipantNotificationDto
{
    public Document Doc { get; set; }
    public ParticipantNotificationType Type { get; set; }
    public Guid? FlowActionId { get; set; }
    public Guid? RuleUserId { get; set; }
    public Guid? ObserverId { get; set; }
    public ParticipantRecipientType RecipientType { get; set; }
}
