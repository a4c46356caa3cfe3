/*
 * Listing form of an SAF occurrence: id, number, top flag, features, photo files and date.
 */
using Melsano.Spa.Api;
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafOccurrenceSummary
{
	public Guid Id { get; set; }
	public string? Number { get; set; }
	public bool Top { get; set; }
	public List<SafFeatureValueModel>? Features { get; set; }
	public List<FileModel>? Photos { get; set; }
	public DateTime? Date { get; set; }
}
