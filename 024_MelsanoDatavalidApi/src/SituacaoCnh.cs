/*
 * Maps each CNH situation to a one-character wire code through EnumMember; the integers 1 to 10
 * are separate from those codes.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Situação da CNH (1)
	/// </summary>
	public enum SituacaoCnh
	{
		[EnumMember(Value = "0")]
		Inexistente = 1,

		[EnumMember(Value = "1")]
		EmissaoAutorizada = 2,

		[EnumMember(Value = "2")]
		EmEmissao = 3,

		[EnumMember(Value = "3")]
		Emitida = 4,

		[EnumMember(Value = "4")]
		Confirmada = 5,

		[EnumMember(Value = "5")]
		ModeloAntigo = 6,

		[EnumMember(Value = "6")]
		Alterada = 7,

		/// <summary>
		/// The codes switch from digits to letters here, so A, B and Z follow code 6 and take
		/// values 8 to 10.
		/// </summary>
		[EnumMember(Value = "A")]
		CanceladaErroDetran = 8,

		[EnumMember(Value = "B")]
		CanceladaErroGrafica = 9,

		[EnumMember(Value = "Z")]
		CanceladaOutrosMotivos = 10
	}
}
