/*
 * Maps the CPF status texts to members through EnumMember, as StringEnumConverter reads and writes
 * them. The match is on the exact lowercase Portuguese text, so "titular falecido" becomes
 * TitularFalecido, and any other string fails deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;


namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum SituacaoCpf
{
	[EnumMember(Value = "regular")]
	Regular,

	[EnumMember(Value = "suspensa")]
	Suspensa,

	[EnumMember(Value = "titular falecido")]
	TitularFalecido,

	[EnumMember(Value = "pendente de regularização")]
	PendenteRegularizacao,

	[EnumMember(Value = "cancelada por multiplicidade")]
	CanceladaPorMultiplicidade,

	[EnumMember(Value = "nula")]
	Nula,

	[EnumMember(Value = "cancelada de oficio")]
	CanceladaDeOficio
}
