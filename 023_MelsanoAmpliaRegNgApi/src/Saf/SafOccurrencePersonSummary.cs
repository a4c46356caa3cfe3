/*
 * Person involved in an SAF occurrence, with optional contact data, birth date, company and
 * feature values.
 */
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafOccurrencePersonSummary
{
	public string? Cpf { get; set; }
	public string? Name { get; set; }
	public string? Phone { get; set; }
	public string? Email { get; set; }
	public DateTime? BirthDate { get; set; }
	public SafOccurrenceCompanySummary? Company { get; set; }
	public List<SafFeatureValueModel>? Features { get; set; }
}
