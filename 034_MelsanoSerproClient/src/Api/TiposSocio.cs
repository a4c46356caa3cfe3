/*
 * Maps partner type codes "1" to "3" to legal person, natural person and foreign partner.
 * Underlying values start at 0, so each is one below its code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum TiposSocio
{
	[System.ComponentModel.Description("Pessoa jurídica")]
	[EnumMember(Value = "1")]
	PessoaJuridica,

	[System.ComponentModel.Description("Pessoa física")]
	[EnumMember(Value = "2")]
	PessoaFisica,

	[System.ComponentModel.Description("Sócio estrangeiro")]
	[EnumMember(Value = "3")]
	SocioEstrangeiro,
}
