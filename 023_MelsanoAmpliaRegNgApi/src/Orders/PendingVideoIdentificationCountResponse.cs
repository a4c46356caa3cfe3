namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Response de quantidade de pedidos com video identificação pendentes para o agente
	/// </summary>
	public class PendingVideoIdentificationCountResponse
	{
		/// <summary>
		/// Quantidade de pedidos com video identificação pendentes para o agente
		/// </summary>
		public int Count { get; set; }
	}
}
