/*
 * Full SAF list filter that adds order number, photo, sync, processing and date criteria to the
 * inherited Type, Features and paging.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafListPaginatedSearchParams : ValidationSafListPaginatedSearchParams
{
	[MaxLength(50)]
	public string? OrderNumber { get; set; }
	/// <summary>
	/// Non-nullable, so it defaults to false when omitted.
	/// </summary>
	public bool AllowPhotoless { get; set; }
	public string? Number { get; set; }
	public bool? PendingSync { get; set; }
	public bool? PendingProcess { get; set; }

	[NoTimeZone]
	[DateOnly]
	public DateTime? StartDate { get; set; }

	[NoTimeZone]
	[DateOnly]
	public DateTime? EndDate { get; set; }
}
