using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Requisição para desvincular agente do pedido
	/// </summary>
	public class UnlinkAgentRequest
	{
		/// <summary>
		/// Motivo da desvinculação
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string Reason { get; set; }

		/// <summary>
		/// Indica se forçará a confirmação ignorando eventuais critérios de segurança
		/// </summary>
		public bool Force { get; set; } = false;
	}
}
