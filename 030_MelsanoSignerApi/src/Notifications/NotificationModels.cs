/*
 * Notification request models for batch actions, reminders and email lists, plus read models for a
 * notification's send state and evidence. The request classes rely on DataAnnotations Required to
 * reject missing values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.Notifications
{
    public class BatchNotificationRequest
    {
        [Required]
        public List<Guid> DocumentIds { get; set; } = default!;

        /// <summary>
        /// Required never fails on a non-nullable enum, so a missing action type arrives as the
        /// enum's default value.
        /// </summary>
        [Required]
        public DocumentBatchActionTypes ActionType { get; set; }

        public bool DisablePendingActionNotifications { get; set; }
    }

    public class CreateFlowActionBatchRemindersRequest
    {
        [Required]
        public List<Guid> DocumentIds { get; set; } = default!;
    }

    public class CreateFlowActionReminderRequest
    {
        /// <summary>
        /// Declared nullable so that Required can catch an omitted id. A plain Guid would default
        /// to Guid.Empty and pass.
        /// </summary>
        [Required]
        public Guid? DocumentId { get; set; }

        [Required]
        public Guid? FlowActionId { get; set; }
    }

    /// <summary>
    /// Inherits both required ids and adds an optional rule user id and phone number.
    /// </summary>
    public class CreateFlowActionWhatsappReminderRequest : CreateFlowActionReminderRequest
    {
        public Guid? SignRuleUserId { get; set; }
        public string? PhoneNumber { get; set; }
    }

    public class EmailListNotificationRequest
    {
        [Required]
        [EmailAddressList]
        public List<string> Emails { get; set; } = default!;
    }

    public class NotificationModel
    {
        public Guid Id { get; set; }
        public NotificationType Type { get; set; }
        public RecipientType RecipientType { get; set; }
        public string? Recipient { get; set; }
        public string? Subject { get; set; }
        public bool IsContentHtml { get; set; }
        public bool IsBlocked { get; set; }
        public NotificationStatus Status { get; set; }
        public string? LastSendError { get; set; }
        public int RetryCount { get; set; }
        public DateTimeOffset? StatusUpdateDate { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset? SendDate { get; set; }
        public List<NotificationEvidenceModel>? Evidences { get; set; }
    }

    public class NotificationEvidenceModel
    {
        public Guid Id { get; set; }
        public NotificationEvidenceTypes Type { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string Text { get; set; }
        public string Ip{ get; set; }
    }
}
