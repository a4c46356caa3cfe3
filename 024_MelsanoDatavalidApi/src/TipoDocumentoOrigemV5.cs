using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Tipos de documentos válidos para a realização de uma consulta
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum TipoDocumentoOrigemV5
	{
		/// <summary>
		/// Carteira de Identidade (RG)
		/// </summary>
		[EnumMember(Value = "RG")]
		Rg = 1,

		/// <summary>
		/// Carteira Profissional (OAB, CREA, CREMEC, etc.)
		/// </summary>
		[EnumMember(Value = "CARTEIRA_PROFISSIONAL")]
		CarteiraProfissional,

		/// <summary>
		/// Passaporte
		/// </summary>
		[EnumMember(Value = "PASSAPORTE")]
		Passaporte,

		/// <summary>
		/// Carteira de Reservista
		/// </summary>
		[EnumMember(Value = "CARTEIRA_RESERVISTA")]
		CarteiraReservista
	}
}
