#nullable disable

using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A user working the manual validation queue, with the status of the status machine (the status
/// is a concurrency check) and the browser window that holds the queue.
/// </summary>
public class BioManualValidationAnalyst
{
	public Guid Id { get; set; }

	public Guid UserId { get; set; }
	public User User { get; set; }

	[NotMapped]
	public BioManualValidationAnalystStatuses Status { get; set; }
	[Required]
	[MaxLength(8)]
	[ConcurrencyCheck]
	public string StatusCode { get => EnumEncoding.GetCode(Status); set => Status = EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(value.Trim()); }

	[NotMapped]
	public DateTimeOffset DateStatusChanged { get; set; }
	public DateTime DateStatusChangedUtc { get => DateStatusChanged.UtcDateTime; set => DateStatusChanged = new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }

	[NotMapped]
	public DateTimeOffset DateLastPoll { get; set; }
	public DateTime DateLastPollUtc { get => DateLastPoll.UtcDateTime; set => DateLastPoll = new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }

	/// <summary>
	/// The window the analyst works from; requests from another window are refused.
	/// </summary>
	public Guid? WindowId { get; set; }

	public List<BioManualValidationAnalysis> Analyses { get; set; }
}
