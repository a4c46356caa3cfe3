/*
 * Maps a legal representative's qualification from two-digit code text such as "05" or "35", with
 * Description as display text. Administrador and Procurador share codes with
 * TiposQualificacaoSocio, but the two enums' numbers differ elsewhere; value 5 is Tutor here and
 * Secretario there, so convert through the code text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum TiposQualificacaoRepresentanteLegalSocio
{
	[System.ComponentModel.Description("Administrador")]
	[EnumMember(Value = "05")]
	Administrador,

	[System.ComponentModel.Description("Curador")]
	[EnumMember(Value = "09")]
	Curador,

	[System.ComponentModel.Description("Mãe")]
	[EnumMember(Value = "14")]
	Mae,

	[System.ComponentModel.Description("Pai")]
	[EnumMember(Value = "15")]
	Pai,

	[System.ComponentModel.Description("Procurador")]
	[EnumMember(Value = "17")]
	Procurador,

	[System.ComponentModel.Description("Tutor")]
	[EnumMember(Value = "35")]
	Tutor
}
