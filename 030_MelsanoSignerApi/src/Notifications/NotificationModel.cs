/*
 * Describes one notification: type, recipient type and recipient, subject, HTML and blocked flags,
 * status with last send error and retry count, and dates. CreationDate is always present, while
 * StatusUpdateDate and SendDate are nullable and may be absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Notifications
{
	public class NotificationModel
	{
		public Guid Id { get; set; }
		public NotificationType Type { get; set; }
		public RecipientType RecipientType { get; set; }
		public string Recipient { get; set; }
		public string Subject { get; set; }
		public bool IsContentHtml { get; set; }
		public bool IsBlocked { get; set; }
		public NotificationStatus Status { get; set; }
		public string LastSendError { get; set; }
		public int RetryCount { get; set; }
		public DateTimeOffset? StatusUpdateDate { get; set; }

		public DateTimeOffset CreationDate { get; set; }

		public DateTimeOffset? SendDate { get; set; }

		public List<NotificationEvidenceModel> Evidences { get; set; }
	}
}
