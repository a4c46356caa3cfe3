using Melsano.GerenciaNet.Api.Common;
using Newtonsoft.Json;

namespace Melsano.GerenciaNet.Api.Pix.Response;

/// <summary>
/// A charge (v2/cob), with the Pix received for it.
/// </summary>
public class CobrancaResponse
{
	public CalendarioModel Calendario { get; set; } = null!;

	public string Txid { get; set; } = null!;

	public LocationModel Loc { get; set; } = null!;

	public CobrancaStatus Status { get; set; }

	public DevedorModel? Devedor { get; set; }

	public ValorModel? Valor { get; set; }

	[JsonProperty("chave")]
	public string? ChavePix { get; set; }

	public List<ReceivedPixModel>? Pix { get; set; }
}

/// <summary>
/// A received Pix payment and its refunds.
/// </summary>
public class ReceivedPixModel
{
	public string EndToEndId { get; set; } = null!;

	public string? Txid { get; set; }

	public string Valor { get; set; } = null!;

	public DateTimeOffset Horario { get; set; }

	public string? InfoPagador { get; set; }

	public List<SolicitarDevolucaoResponse>? Devolucoes { get; set; }
}

/// <summary>
/// Answer of GET v2/pix.
/// </summary>
public class ConsultarPixRecebidosResponse
{
	public List<ReceivedPixModel> Pix { get; set; } = new();
}

/// <summary>
/// Answer of GET v2/loc/{id}/qrcode: the copy-and-paste text and the image.
/// </summary>
public class LocationQrCodeResponse
{
	public string Qrcode { get; set; } = null!;

	public string? ImagemQrcode { get; set; }
}

/// <summary>
/// A refund (devolução).
/// </summary>
public class SolicitarDevolucaoResponse
{
	public string Id { get; set; } = null!;

	public string? RtrId { get; set; }

	public string Valor { get; set; } = null!;

	public string? Status { get; set; }
}
