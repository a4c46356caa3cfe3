using Melsano.AmpliaRegNg.Api.DocumentValidation;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início do processo de confirmação
	/// </summary>
	public class StartOrderConfirmationFromQueueResponse
	{
		/// <summary>
		/// Indica se obteve sucesso na operação do método
		/// </summary>
		public bool Success { get; set; }
		/// <summary>
		/// Razão da falha
		/// </summary>
		public StartOrderConfirmationFromQueueFailure? Failure { get; set; }
		/// <summary>
		/// Número do pedido da fila de confirmaçao
		/// </summary>
		public string OrderNumber { get; set; }
	}
}
