using Melsano.Signer.Api;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// Wraps a model for use in ParticipantsNotificationTask method and generate distinct participantsNotification.
    /// </summary>
    public class ParticipantNotificationConfigDto
    {
        /// <summary>
        /// Informations to singnerJwt url.
        /// </summary>
        public NotificationUserDto User { get; set; }
        /// <summary>
        /// Type of participant notification.
        /// </summary>
        public ParticipantNotificationType Type { get; set; }
        /// <summary>
        /// dentifier of flowAction used to generate notificationUser signerJwt.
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
}
