/*
 * Json.NET reads and writes these members as their upper-case EnumMember texts because the type
 * carries StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Situação da CNH (1)
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SituacaoCnhV5
	{
		[EnumMember(Value = "EM_EMISSAO")]
		EmEmissao = 1,

		[EnumMember(Value = "EMITIDA")]
		Emitida = 2,

		[EnumMember(Value = "CANCELADA")]
		Cancelada = 3
	}
}
