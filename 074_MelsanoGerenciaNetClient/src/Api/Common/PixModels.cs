namespace Melsano.GerenciaNet.Api.Common;

/// <summary>
/// Charge status (cob.status).
/// </summary>
public enum CobrancaStatus
{
	ATIVA,
	CONCLUIDA,
	REMOVIDA_PELO_USUARIO_RECEBEDOR,
	REMOVIDA_PELO_PSP
}

/// <summary>
/// Charge calendar: expiration in seconds from creation.
/// </summary>
public class CalendarioModel
{
	public DateTimeOffset? Criacao { get; set; }

	public int Expiracao { get; set; }
}

/// <summary>
/// The payer.
/// </summary>
public class DevedorModel
{
	public string? Nome { get; set; }

	public string? Cpf { get; set; }
}

/// <summary>
/// Amount as a decimal string with two places, e.g. "0.28".
/// </summary>
public class ValorModel
{
	public string Original { get; set; } = null!;
}

/// <summary>
/// The location (payload) of a charge; its id gives the QR code.
/// </summary>
public class LocationModel
{
	public int Id { get; set; }

	public string? Location { get; set; }
}
