/*
 * Maps the registration status codes used by SituacaoCadastral2.Codigo, with Description as
 * display text. Codes run "1" to "5" and then "8", with no members for "6" or "7", so Baixada has
 * underlying value 5 while its wire code is "8".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum TiposSituacaoCadastral
{
	[System.ComponentModel.Description("Nula")]
	[EnumMember(Value = "1")]
	Nula,

	[System.ComponentModel.Description("Ativa")]
	[EnumMember(Value = "2")]
	Ativa,

	[System.ComponentModel.Description("Suspensa")]
	[EnumMember(Value = "3")]
	Suspensa,

	[System.ComponentModel.Description("Inapta")]
	[EnumMember(Value = "4")]
	Inapta,

	[System.ComponentModel.Description("Ativa não regular")]
	[EnumMember(Value = "5")]
	AtivaNaoRegular,

	[System.ComponentModel.Description("Baixada")]
	[EnumMember(Value = "8")]
	Baixada
}
