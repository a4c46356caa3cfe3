/*
 * Pairs each CPF registration status with the lowercase Portuguese phrase, accents included, that
 * serves as its serialized text.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
	/// <summary>
	/// Situação cadastral do CPF (4)
	/// </summary>
	public enum SituacaoCpf
	{
		[EnumMember(Value = "regular")]
		Regular = 1,

		/// <summary>
		/// Values after Regular are implicit and run 2 through 8 in list order, so inserting a
		/// member renumbers every later one.
		/// </summary>
		[EnumMember(Value = "cancelada por encerramento de espólio")]
		CanceladaEncerramentoEspolio,

		[EnumMember(Value = "suspensa")]
		Suspensa,

		[EnumMember(Value = "cancelada por óbito sem espólio")]
		CanceladaObitoSemEspolio,

		[EnumMember(Value = "pendente de regularização")]
		PendenteRegularizacao,

		[EnumMember(Value = "cancelada por multiplicidade")]
		CanceladaMultiplicidade,

		[EnumMember(Value = "nula")]
		Nula,

		[EnumMember(Value = "cancelada de oficio")]
		CanceladaOficio
	}
}
