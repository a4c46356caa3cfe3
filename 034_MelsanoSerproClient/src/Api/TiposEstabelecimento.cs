/*
 * Maps establishment type codes: "1" becomes Matriz and "2" becomes Filial. Description holds the
 * display text, while the underlying numbers 0 and 1 are not the wire codes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum TiposEstabelecimento
{
	[System.ComponentModel.Description("Matriz")]
	[EnumMember(Value = "1")]
	Matriz,

	[System.ComponentModel.Description("Filial")]
	[EnumMember(Value = "2")]
	Filial
}
