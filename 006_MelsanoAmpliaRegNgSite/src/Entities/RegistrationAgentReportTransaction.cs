/*
 * Logs one report event for a registration agent, made of an optional UTC timestamp and an
 * optional event type. Each is held as an unmapped value with a mapped column that converts it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class RegistrationAgentReportTransaction
{
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	[NotMapped]
	public DateTimeOffset? Date { get; set; }
	public DateTime? DateUtc
	{
		get => Date?.UtcDateTime;
		set => Date = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
	}

	public Guid RegistrationAgentId { get; set; }
	public RegistrationAgent RegistrationAgent { get; set; }

	[NotMapped]
	public RegistrationAgentReportEventTypes? Type { get; set; }

	[MaxLength(3)]
	public string? TypeCode
	{
		// A null type stores a null code and a null code reads back as null; other values pass
		// through EnumEncoding.
		get => Type.HasValue ? EnumEncoding.GetCode(Type.Value) : null;
		set => Type = value == null ? null : EnumEncoding.GetValue<RegistrationAgentReportEventTypes>(value);
	}
}
