/*
 * Same shape as the config DTO, but carries a Document entity in place of a notification user; no
 * behavior.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class FlowActionNotificationDto
    {
        public Document Doc { get; set; }
        public FlowActionNotificationType Type { get; set; }
        public Guid? FlowActionId { get; set; }
        public Guid? SignRuleUserId { get; set; }
    }
}
