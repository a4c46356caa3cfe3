/*
 * One identification document recorded in an SAF occurrence, with its type, issuer, numbers,
 * place, dates and copy number.
 */
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafOccurrenceDocumentSummary
{
	/// <summary>
	/// Type, FirstNumber, State and Country are non-nullable but start null until assigned, while
	/// the rest are optional.
	/// </summary>
	public SafEntitySummary Type { get; set; } = null!;
	public SafEntitySummary? IssuingAuthority { get; set; }
	public string? Book { get; set; }
	public string? Page { get; set; }
	public string FirstNumber { get; set; } = null!;
	public string? SecondNumber { get; set; }
	public string? OtherNumber { get; set; }
	public string? OtherDescription { get; set; }
	public string State { get; set; } = null!;
	public string Country { get; set; } = null!;
	public DateTime? IssueDate { get; set; }
	public DateTime? ExpirationDate { get; set; }
	public int? CopyNumber { get; set; }
	public DateTime? FirstLicenseDate { get; set; } // CNH
}
