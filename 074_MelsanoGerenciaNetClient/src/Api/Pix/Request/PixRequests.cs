using Melsano.GerenciaNet.Api.Common;
using Newtonsoft.Json;

namespace Melsano.GerenciaNet.Api.Pix.Request;

/// <summary>
/// Body of POST v2/cob (immediate charge); an empty key takes the configured Pix key.
/// </summary>
public class CobrancaImediataRequest
{
	public CalendarioModel Calendario { get; set; } = null!;

	public DevedorModel? Devedor { get; set; }

	public ValorModel Valor { get; set; } = null!;

	[JsonProperty("chave")]
	public string? ChavePix { get; set; }
}

/// <summary>
/// Query of GET v2/pix (received Pix in a time window, filtered by charge and payer).
/// </summary>
[QueryModel]
public class ConsultarPixRecebidosRequest
{
	public DateTimeOffset Inicio { get; set; }

	public DateTimeOffset Fim { get; set; }

	[JsonProperty("txid")]
	public string? TxId { get; set; }

	public string? Cpf { get; set; }
}

/// <summary>
/// Body of PUT v2/pix/{e2eid}/devolucao/{id}.
/// </summary>
public class SolicitarDevolucaoRequest
{
	public string Valor { get; set; } = null!;
}
