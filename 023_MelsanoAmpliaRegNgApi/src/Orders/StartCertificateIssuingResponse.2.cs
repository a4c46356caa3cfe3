using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início de um processo de emissão
	/// </summary>
	public class StartCertificateIssuingResponse : FailableResponse<StartCertificateIssuingFailures>
	{
		/// <summary>
		/// Dados a serem assinados
		/// </summary>
		public byte[] ToSignHash { get; set; }
		/// <summary>
		/// Algoritmo do hash a ser assinado
		/// </summary>
		public string DigestAlgorithm { get; set; }
		/// <summary>
		/// URL para download do termo de titularidade
		/// </summary>
		public string AgreementUrl { get; set; }
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Tempo de espera para emissão de novo certificado
		/// </summary>
		public int ExpiresIn { get; set; }
		/// <summary>
		/// Informações caso o tamanho da chave enviado esteja fora do limite permitido
		/// </summary>
		public BadKeySizeInfo BadKeySizeInfo { get; set; }
	}
}
