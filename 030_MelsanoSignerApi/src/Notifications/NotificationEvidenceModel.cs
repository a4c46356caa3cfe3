/*
 * One evidence record of a notification: its id, NotificationEvidenceTypes type, creation date,
 * text and an IP string.
 */
using System;

namespace Melsano.Signer.Api.Notifications
{
	public class NotificationEvidenceModel
	{
		public Guid Id { get; set; }
		public NotificationEvidenceTypes Type { get; set; }
		public DateTimeOffset CreationDate { get; set; }
		public string Text { get; set; }
		public string Ip { get; set; }
	}
}
