using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do inicio de revogacao
	/// </summary>
	public class StartAgentRevocationResponse
	{
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Arquivo a ser assinado pelo agente
		/// </summary>
		public FileToSign FileToSign { get; set; }
	}
}
