/*
 * Base record of an SAF search: when it ran, which authority ran it, and how many matches it
 * found.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafSearch
{
	public DateTimeOffset SearchDate { get; set; }
	public string AuthorityName { get; set; } = null!;
	public int Matches { get; set; }
}
