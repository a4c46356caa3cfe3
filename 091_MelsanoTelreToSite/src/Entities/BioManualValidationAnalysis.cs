#nullable disable

using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// One analyst's (or manager's) turn on a manual validation: open while it has no outcome. The
/// outcome is a concurrency check, so a verdict and a timeout cannot both close it.
/// </summary>
public class BioManualValidationAnalysis
{
	public Guid Id { get; set; }

	public Guid ValidationId { get; set; }
	public BioManualValidation Validation { get; set; }

	public Guid AnalystId { get; set; }
	public BioManualValidationAnalyst Analyst { get; set; }

	[NotMapped]
	public BioManualValidationRoles Role { get; set; }
	[Required]
	[MaxLength(8)]
	public string RoleCode { get => EnumEncoding.GetCode(Role); set => Role = EnumEncoding.GetValue<BioManualValidationRoles>(value.Trim()); }

	/// <summary>
	/// The slot the analysis holds while open (analysts 1 and 2, the manager after them); null once
	/// released.
	/// </summary>
	public int? Slot { get; set; }

	[NotMapped]
	public BioManualValidationAnalysisOutcomes? Outcome { get; set; }
	[MaxLength(8)]
	[ConcurrencyCheck]
	public string OutcomeCode
	{
		get => Outcome.HasValue ? EnumEncoding.GetCode(Outcome.Value) : null;
		set => Outcome = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<BioManualValidationAnalysisOutcomes>(value.Trim());
	}

	[NotMapped]
	public bool IsOpen => Outcome == null;

	/// <summary>
	/// The subject face image the analyst compares the captured face with.
	/// </summary>
	public Guid? ReferenceFaceImageId { get; set; }

	[NotMapped]
	public DateTimeOffset DateStarted { get; set; }
	public DateTime DateStartedUtc { get => DateStarted.UtcDateTime; set => DateStarted = new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }

	/// <summary>
	/// An unset date is stored as the minimum value, as the session dates.
	/// </summary>
	[NotMapped]
	public DateTimeOffset? DateEnded { get; set; }
	public DateTime DateEndedUtc { get => DateEnded?.UtcDateTime ?? default; set => DateEnded = value == default ? null : new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }
}
