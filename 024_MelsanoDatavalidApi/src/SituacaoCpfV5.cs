/*
 * Json.NET maps these CPF statuses to and from their upper-case EnumMember codes through the
 * StringEnumConverter on the type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Situação cadastral do CPF (4)
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SituacaoCpfV5
	{
		[EnumMember(Value = "REGULAR")]
		Regular = 1,

		[EnumMember(Value = "SUSPENSA")]
		Suspensa,

		[EnumMember(Value = "TITULAR_FALECIDO")]
		TitularFalecido,

		[EnumMember(Value = "PENDENTE_REGULARIZACAO")]
		PendenteRegularizacao,

		[EnumMember(Value = "CANCELADA_MULTIPLICIDADE")]
		CanceladaMultiplicidade,

		[EnumMember(Value = "NULA")]
		Nula,

		/// <summary>
		/// The serialized text is CANCELADA_OFICIO rather than the member name, and this last
		/// member has the implicit value 7.
		/// </summary>
		[EnumMember(Value = "CANCELADA_OFICIO")]
		CanceladaDeOficio
	}
}
