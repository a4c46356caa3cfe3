/*
 * Company details attached to an SAF occurrence person, where every field is an optional string,
 * including CNPJ, CNAE, zip code and phones.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafOccurrenceCompanySummary
{
	public string? Cnpj { get; set; }
	public string? Abbreviation { get; set; }
	public string? Address { get; set; }
	public string? Complement { get; set; }
	public string? ZipCode { get; set; }
	public string? Name { get; set; }
	public string? Landline { get; set; }
	public string? Phone { get; set; }
	public string? Cnae { get; set; }
	public string? City { get; set; }
	public string? State { get; set; }
}
