using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início do processo de confirmação
	/// </summary>
	public class StartOrderConfirmationResponse
	{
		/// <summary>
		/// Indica se obteve sucesso na operação do método
		/// </summary>
		public bool Success { get; set; }
		/// <summary>
		/// Razão da falha
		/// </summary>
		public StartOrderConfirmationFailure? Failure { get; set; }

	}
}
