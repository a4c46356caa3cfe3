#nullable  enable
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// OrderNumber is capped at 50 characters, as in the fraud-registry search.
/// </summary>
public class RestBioStartRequest
{
	/// <summary>
	/// Only orders with ValidationVerifyIdentificationDocument = true will work with this end-point.
	/// </summary>
	[MaxLength(50)]
	public string? OrderNumber { get; set; }
}
