using Melsano.Amplia.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{

	/// <summary>
	/// Subject operation parameters
	/// </summary>
	public class SubjectOperationRequest
	{
		/// <summary>
		/// Order number
		/// </summary>
		[Required]
		[MaxLength(50)]
		public string OrderNumber { get; set; }

		/// <summary>
		/// Informe a Chave de emissão 1 para disparar o processo até a assinatura do Agreement utilizando o Token digital
		/// </summary>
		public string IssueKey1 { get; set; }

		/// <summary>
		/// Chave de emissão 2
		/// </summary>
		[Required]
		public string IssueKey2 { get; set; }
	}
}
