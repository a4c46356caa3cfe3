using Melsano.AmpliaRegNg.Api.Users;
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// One status change of an order. PreviousStatus is nullable, so a record may carry no prior
	/// status. The pendency, decline and revocation reasons are separate nullable fields, so a
	/// reader must check each one for null instead of inferring which is set from Status.
	/// ReasonDesc is optional free text that sits beside those reasons.
	/// </summary>
	public class OrderStatusTransitionModel
	{
		/// <summary>
		/// Identificador do Pedido
		/// </summary>
		public Guid OrderId { get; set; }
		/// <summary>
		/// Número identificador do Pedido
		/// </summary>
		public string OrderNumber { get; set; }
		/// <summary>
		/// Identificador de Venda
		/// </summary>
		public string OrderSaleNumber { get; set; }
		/// <summary>
		/// Status Anterior
		/// </summary>
		public OrderStatus? PreviousStatus { get; set; }
		/// <summary>
		/// Status Atual
		/// </summary>
		public OrderStatus Status { get; set; }
		/// <summary>
		/// Data na qual a mudança de status ocorreu
		/// </summary>
		public DateTimeOffset Date { get; set; }
		/// <summary>
		/// Agente Validador do Pedido
		/// </summary>
		public UserDisplayModel ValidationAgent { get; set; }
		/// <summary>
		/// Agente Confirmador do Pedido
		/// </summary>
		public UserDisplayModel ConfirmationAgent { get; set; }
		/// <summary>
		/// Descrição
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Razão da Pendência
		/// </summary>
		public OrderPendencyReasons? PendencyReason { get; set; }
		/// <summary>
		/// Razão da Declinação
		/// </summary>
		public OrderDeclineReasons? DeclineReason { get; set; }
		/// <summary>
		/// Razão da Revogação
		/// </summary>
		public OrderRevocationReasons? RevocationReason { get; set; }
		/// <summary>
		/// Opcional - Descrição breve da razão, para melhor entendimento do usuário
		/// </summary>
		public string ReasonDesc { get; set; }
		public bool IsConfirmationAgentAnonymized { get; set; }
	}
}
