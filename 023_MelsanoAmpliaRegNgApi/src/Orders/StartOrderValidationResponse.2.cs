using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início do processo de validacao
	/// </summary>
	public class StartOrderValidationResponse
	{
		/// <summary>
		/// Indica se obteve sucesso na operação do método
		/// </summary>
		public bool Success { get; set; }
		/// <summary>
		/// Razão da falha
		/// </summary>
		public StartOrderValidationFailure? Failure { get; set; }
	}
}
