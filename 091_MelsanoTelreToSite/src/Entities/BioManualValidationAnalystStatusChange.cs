/*
 * Records one change of an analyst's status as string codes for the from-status, the to-status and
 * the reason, with the date stored in UTC. With #nullable disable, a first change can leave its
 * from-status null without warnings.
 */
#nullable disable

using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// One change of an analyst's status, with why it happened (the analyst's action or a timeout).
/// The first change of a new analyst has no previous status.
/// </summary>
public class BioManualValidationAnalystStatusChange
{
	public Guid Id { get; set; }

	public Guid AnalystId { get; set; }
	public BioManualValidationAnalyst Analyst { get; set; }

	[NotMapped]
	public BioManualValidationAnalystStatuses? FromStatus { get; set; }
	[MaxLength(8)]
	public string FromStatusCode
	{
		get => FromStatus.HasValue ? EnumEncoding.GetCode(FromStatus.Value) : null;
		// A blank or whitespace-only code becomes null. Trim lets a space-padded code decode.
		set => FromStatus = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(value.Trim());
	}

	[NotMapped]
	public BioManualValidationAnalystStatuses ToStatus { get; set; }
	/// <summary>
	/// Required, and the setter calls Trim on the value, so a null code throws.
	/// </summary>
	[Required]
	[MaxLength(8)]
	public string ToStatusCode { get => EnumEncoding.GetCode(ToStatus); set => ToStatus = EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(value.Trim()); }

	[NotMapped]
	public BioManualValidationAnalystStatusChangeReasons Reason { get; set; }
	[Required]
	[MaxLength(8)]
	public string ReasonCode { get => EnumEncoding.GetCode(Reason); set => Reason = EnumEncoding.GetValue<BioManualValidationAnalystStatusChangeReasons>(value.Trim()); }

	[NotMapped]
	public DateTimeOffset Date { get; set; }
	/// <summary>
	/// SpecifyKind marks the read value as UTC, so the offset is zero whatever Kind the provider
	/// returned.
	/// </summary>
	public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)); }
}
