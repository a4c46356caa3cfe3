namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados de um pedido pre-aprovado
	/// </summary>
	public class PreApprovedOrderResponse
	{
		/// <summary>
		/// Número do pedido
		/// </summary>
		public string OrderNumber { get; set; }
		/// <summary>
		/// Chave de emissao 1
		/// </summary>
		public string IssueKey1 { get; set; }
		/// <summary>
		/// Chave de emissao 2
		/// </summary>
		public string IssueKey2 { get; set; }
		/// <summary>
		/// Link de emissao
		/// </summary>
		public string IssueLink { get; set; }
		/// <summary>
		/// Link de emissao contendo a chave 1
		/// </summary>
		public string IssueLinkWithKey1 { get; set; }
		/// <summary>
		/// Link de emissao contendo as duas chaves
		/// </summary>
		public string IssueLinkWithKeys { get; set; }
	}
}
