/*
 * Input counterpart of ServicePlaceRegulationModel, with length limits on the text fields.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces.Regulation;

public class ServicePlaceRegulationRequest
{
	[MaxLength(20)]
	public string? OfficeNumber { get; set; }
	[DateOnly]
	public DateTime? Date { get; set; }
	public RegulationSenderEntityTypes? SenderEntity { get; set; }
	/// <summary>
	/// The regex must match the whole value, so only digits pass: "00123" passes and "12-3" fails.
	/// </summary>
	[MaxLength(20)]
	[RegularExpression("[0-9]*")]
	public string? ProcessNumber { get; set; }
	public bool? IsDeferred { get; set; }
	[MaxLength(300)]
	public string? Note { get; set; }
}
