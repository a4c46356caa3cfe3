/*
 * Generic entry with an id, type, name and code, reused as a lookup summary across SAF occurrence
 * types.
 */
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafEntitySummary
{
	public Guid Id { get; set; }
	public SafEntityTypes Type { get; set; }
	public string Name { get; set; } = null!;       // Outras.Dsc_nome_outras
	public int Code { get; set; }                       // Outras.Cod_nome_outras
}
