/*
 * Records a notification about an order or agent, with the times its email and SMS were sent. Its
 * type and dates are stored as codes and UTC values. Enqueue hands the notification's Id to
 * NotifyJob for background delivery.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class Notification
{
	public Guid Id { get; set; }

	[NotMapped]
	public NotificationTypes Type { get; set; }

	[Required]
	[MaxLength(2)]
	public string TypeCode
	{
		get { return EnumEncoding.GetCode(Type); }
		set { Type = EnumEncoding.GetValue<NotificationTypes>(value); }
	}

	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }
	public DateTime CreationDateUtc {
		get { return CreationDate.UtcDateTime; }
		set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
	}

	[NotMapped]
	public DateTimeOffset? EmailSentDate { get; set; }
	public DateTime? EmailSentDateUtc
	{
		get { return EmailSentDate?.UtcDateTime; }
		// Null stays null; any other value is taken as UTC with zero offset.
		set { EmailSentDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
	}

	[NotMapped]
	public DateTimeOffset? SmsSentDate { get; set; }
	public DateTime? SmsSentDateUtc
	{
		get { return SmsSentDate?.UtcDateTime; }
		set { SmsSentDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
	}
	public bool IsCompleted { get; set; } // Whether the notification job has already tried to sende every typed communication channel (email, sms, etc.)

	public Guid? OrderId { get; set; }
	public Order Order { get; set; }

	public Guid? AgentId { get; set; }
	public Agent Agent { get; set; }

	/// <summary>
	/// Passes only Id to the scheduled job, not this instance.
	/// </summary>
	public void Enqueue(IJobScheduler jobScheduler)
	{
		NotifyJob.Enqueue(jobScheduler, Id);
	}
}
