/*
 * Holds the RFB comparison: a returned name with similarity score, plus CPF status and birth-date
 * match flags.
 */
namespace Melsano.SerproClient.Api.Result;

public class RFBResult
{
	public string? Nome { get; set; }

	public float? NomeSimilaridade { get; set; }

	public bool? SituacaoCpf { get; set; }

	public bool? DataNascimento { get; set; }
}
