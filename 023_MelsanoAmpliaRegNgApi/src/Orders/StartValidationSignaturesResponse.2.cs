using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados para iniciar assinaturas de validacao do pedido
	/// </summary>
	public class StartValidationSignaturesResponse
	{
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Termo de validacao a ser assinado
		/// </summary>
		public FileToSign AgreementToSign { get; set; }
		/// <summary>
		/// Dossie a ser assinado
		/// </summary>
		public FileToSign DossierToSign { get; set; }
	}
}
