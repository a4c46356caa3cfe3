using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Requisição para iniciar a reutilização dos dados de um pedido anterior
	/// </summary>
	public class ReuseOrderRequest
	{
		/// <summary>
		/// Número do pedido será reutilizado
		/// </summary>
		[Required]
		[MaxLength(50)]
		public string ReusedOrderNumber { get; set; }
	}
}
