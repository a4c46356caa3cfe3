/*
 * Lists the 27 Brazilian federative units, each serialized as its two-letter code, which is the
 * same as its name.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Unidade da Federação
	/// </summary>
	public enum Uf
	{
		[EnumMember(Value = "AC")]
		AC = 1,

		/// <summary>
		/// Only AC is numbered explicitly; the rest count up from 2 in listed order, which is not
		/// alphabetical, so AP is 3 and AM is 4.
		/// </summary>
		[EnumMember(Value = "AL")]
		AL,

		[EnumMember(Value = "AP")]
		AP,

		[EnumMember(Value = "AM")]
		AM,

		[EnumMember(Value = "BA")]
		BA,

		[EnumMember(Value = "CE")]
		CE,

		[EnumMember(Value = "DF")]
		DF,

		[EnumMember(Value = "ES")]
		ES,

		[EnumMember(Value = "GO")]
		GO,

		[EnumMember(Value = "MA")]
		MA,

		[EnumMember(Value = "MT")]
		MT,

		[EnumMember(Value = "MS")]
		MS,

		[EnumMember(Value = "MG")]
		MG,

		[EnumMember(Value = "PA")]
		PA,

		[EnumMember(Value = "PB")]
		PB,

		[EnumMember(Value = "PR")]
		PR,

		[EnumMember(Value = "PE")]
		PE,

		[EnumMember(Value = "PI")]
		PI,

		[EnumMember(Value = "RJ")]
		RJ,

		[EnumMember(Value = "RN")]
		RN,

		/// <summary>
		/// RS comes before RO, so RS is 21 and RO is 22, and reordering these lines changes the
		/// integers.
		/// </summary>
		[EnumMember(Value = "RS")]
		RS,

		[EnumMember(Value = "RO")]
		RO,

		[EnumMember(Value = "RR")]
		RR,

		[EnumMember(Value = "SC")]
		SC,

		[EnumMember(Value = "SP")]
		SP,

		[EnumMember(Value = "SE")]
		SE,

		[EnumMember(Value = "TO")]
		TO
	}
}
