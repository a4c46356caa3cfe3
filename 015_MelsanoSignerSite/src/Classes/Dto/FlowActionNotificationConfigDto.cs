/*
 * Plain settable data with no behavior: a notification user, a notification type and two optional
 * Guid identifiers.
 */
using Melsano.Signer.Api;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class FlowActionNotificationConfigDto
    {
        public NotificationUserDto User { get; set; }
        public FlowActionNotificationType Type { get; set; }
        public Guid? FlowActionId { get; set; }
        public Guid? SignRuleUserId { get; set; }
    }
}
