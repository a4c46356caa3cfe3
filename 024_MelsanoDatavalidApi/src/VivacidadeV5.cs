using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Situação da verificação de vivacidade (apenas Enterprise v5) (4)
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum VivacidadeV5
	{
		/// <summary>
		/// Under StringEnumConverter, any text other than these three fails to deserialize.
		/// </summary>
		[EnumMember(Value = "REAL")]
		Real = 1,

		[EnumMember(Value = "FAKE")]
		Fake = 2,

		[EnumMember(Value = "BAD_QUALITY")]
		BadQuality = 3
	}
}
