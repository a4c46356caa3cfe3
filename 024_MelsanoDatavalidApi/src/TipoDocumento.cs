namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Tipos de documentos válidos para a realização de uma consulta
	/// </summary>
	public enum TipoDocumento
	{
		/// <summary>
		/// Carteira de Identidade (RG)
		/// </summary>
		Identidade = 1,

		/// <summary>
		/// Carteira Profissional (OAB, CREA, CREMEC, etc.)
		/// </summary>
		Profissional,

		/// <summary>
		/// Passaporte
		/// </summary>
		Passaporte,

		/// <summary>
		/// Carteira de Reservista
		/// </summary>
		Reservista
	}
}
