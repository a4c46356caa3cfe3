namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados para iniciar assinaturas de validacao do pedido
	/// </summary>
	public class StartValidationSignaturesRequest
	{
		/// <summary>
		/// Agent certificate
		/// </summary>
		public byte[] AgentCertificate { get; set; }
	}
}
