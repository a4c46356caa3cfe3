/*
 * Maps company size codes through EnumMember text, while Description gives display text. Wire
 * codes skip numbers, so "3" reads as EmpresaPequenoPorte, whose underlying value is 1, and "5"
 * reads as DemaisEmpresas with value 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum TiposPorteEmpresa
{
	[System.ComponentModel.Description("Micro empresa")]
	[EnumMember(Value = "1")]
	Microempresa,

	[System.ComponentModel.Description("Empresa de pequeno porte")]
	[EnumMember(Value = "3")]
	EmpresaPequenoPorte,

	[System.ComponentModel.Description("Demais empresas")]
	[EnumMember(Value = "5")]
	DemaisEmpresas
}
