using Melsano.Spa.Api;
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parâmetros para consulta de mudanças de estado de pedidos
	/// </summary>
	public class OrderStatusTransitionSearchParams : PaginatedSearchParams
	{
		/// <summary>
		/// Data inicial do intervalo de busca
		/// </summary>
		public DateTimeOffset? StartDate { get; set; }
		/// <summary>
		/// Data final do intervalo de busca
		/// </summary>
		public DateTimeOffset? EndDate { get; set; }
	}
}
