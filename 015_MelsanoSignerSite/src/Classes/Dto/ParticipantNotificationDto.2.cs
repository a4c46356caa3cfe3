using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// DTO to filter user with notification open.
/// A notificationUser dto can't have more than one document
/// and can only contains one of other objects, like flowAction, observer or approverRuleUser to simplify grouping.
/// </summary>
public class ParticipantNotificationDto
{
    /// <summary>
    /// Document that the user has flowAction or is watching.
    /// </summary>
    public Document Doc { get; set; }

    /// <summary>
    /// Decides which counter in the collection the item goes to: DocumentAsObserver or any flow
    /// action type.
    /// </summary>
    public ParticipantNotificationType Type { get; set; }
    /// <summary>
    /// FlowAction identifier that the user has to sign
    /// </summary>
    public Guid? FlowActionId { get; set; }

    /// <summary>
    /// Identifier of approver rule used to generate notificationUser signerJwt.
    /// </summary>
    public Guid? RuleUserId { get; set; }

    /// <summary>
    /// Observer identifier needed to sign observer document.
    /// </summary>
    public Guid? ObserverId { get; set; }

    /// <summary>
    /// Participant role in the flow
    /// </summary>
    public ParticipantRecipientType RecipientType { get; set; }
}
