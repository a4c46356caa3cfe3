using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Pedido de pendencia
	/// </summary>
	public class OrderPendencyRequest
	{
		/// <summary>
		/// Descrição do motivo
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string Description { get; set; }

		/// <summary>
		/// Razão da Pendencia
		/// </summary>
		[RequiredNonDefault]
		public OrderPendencyReasons Reason { get; set; }

		/// <summary>
		/// Opcional - Descrição breve da razão, para melhor entendimento do usuário
		/// </summary>
		[MaxLength(50)]
		public string ReasonDesc { get; set; }
	}
}
