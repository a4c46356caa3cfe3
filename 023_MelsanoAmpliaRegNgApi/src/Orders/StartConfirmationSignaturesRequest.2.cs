namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados para iniciar assinaturas de confirmação do pedido
	/// </summary>
	public class StartConfirmationSignaturesRequest
	{
		/// <summary>
		/// Agent certificate
		/// </summary>
		public byte[] AgentCertificate { get; set; }
	}
}
