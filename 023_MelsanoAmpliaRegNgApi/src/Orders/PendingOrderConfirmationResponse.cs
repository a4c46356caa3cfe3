namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do pedido de quantidade de pedidos pendentes de confirmação
	/// </summary>
	public class PendingOrderConfirmationResponse
	{
		/// <summary>
		/// Quantidade de pedidos pendentes de confirmação
		/// </summary>
		public int Count { get; set; }
	}
}
