using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do inicio de confirmação
	/// </summary>
	public class StartConfirmationSignaturesResponse
	{
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Dossie
		/// </summary>
		public FileToSign DossierToSign { get; set; }
		/// <summary>
		/// Termo de responsabilidade de agente
		/// </summary>
		public FileToSign AgreementToSign { get; set; }

	}
}
