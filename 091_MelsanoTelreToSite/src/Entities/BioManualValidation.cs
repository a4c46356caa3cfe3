#nullable disable

using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A bio authentication queued for manual validation by analysts (and a manager on conflicts).
/// The status and the verdict count are concurrency checks, so two analysts resolving the same
/// item at once cannot both win.
/// </summary>
public class BioManualValidation
{
	public Guid Id { get; set; }

	public Guid SubscriptionId { get; set; }
	public Subscription Subscription { get; set; }

	public Guid BioSessionId { get; set; }
	[ForeignKey(nameof(BioSessionId))]
	public BioAuthenticationSession Session { get; set; }

	[NotMapped]
	public DateTimeOffset DateEnqueued { get; set; }
	public DateTime DateEnqueuedUtc { get => DateEnqueued.UtcDateTime; set => DateEnqueued = new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }

	[NotMapped]
	public BioManualValidationStatuses Status { get; set; }
	[Required]
	[MaxLength(8)]
	[ConcurrencyCheck]
	public string StatusCode { get => EnumEncoding.GetCode(Status); set => Status = EnumEncoding.GetValue<BioManualValidationStatuses>(value.Trim()); }

	[ConcurrencyCheck]
	public int VerdictsCount { get; set; }

	[NotMapped]
	public DateTimeOffset? DateResolved { get; set; }
	public DateTime? DateResolvedUtc { get => DateResolved?.UtcDateTime; set => DateResolved = value.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)) : null; }

	[NotMapped]
	public DateTimeOffset? DateConflicted { get; set; }
	public DateTime? DateConflictedUtc { get => DateConflicted?.UtcDateTime; set => DateConflicted = value.HasValue ? new DateTimeOffset(DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)) : null; }

	public List<BioManualValidationAnalysis> Analyses { get; set; }

	/// <summary>
	/// Approved, Rejected, Expired and Abandoned end the validation; Pending, InAnalysis and
	/// Conflicted (waiting for a manager) do not.
	/// </summary>
	[NotMapped]
	public bool IsTerminal => Status is BioManualValidationStatuses.Approved or BioManualValidationStatuses.Rejected
		or BioManualValidationStatuses.Expired or BioManualValidationStatuses.Abandoned;
}
