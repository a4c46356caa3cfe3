using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início da validação por videoidentificação a partir da fila
	/// </summary>
	public class StartVideoIdentificationValidationFromQueueResponse : FailableResponse<StartVideoIdentificationValidationFromQueueFailure>
	{
		/// <summary>
		/// Número do pedido da fila de videoidentificação
		/// </summary>
		public string OrderNumber { get; set; }
	}
}
