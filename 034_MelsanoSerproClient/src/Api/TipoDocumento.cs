namespace Melsano.SerproClient.Api;

/// <summary>
/// Numbering starts at 1 (Identidade 1, Reservista 4). The default 0 names no member.
/// </summary>
public enum TipoDocumento
{
	Identidade = 1,
	Profissional,
	Passaporte,
	Reservista,
	// The driver licence, as the site (006) names it.
	Cnh,
	CNH = Cnh,
}
