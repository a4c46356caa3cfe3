using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início de um processo de emissão
	/// </summary>
	public class PrepareCertificateIssuingResponse : FailableResponse<PrepareCertificateIssuingFailures>
	{
		/// <summary>
		/// Tamanho da chave a ser utilizada na emissão (somente chave onvencional)
		/// </summary>
		public int? KeySize { get; set; }
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Tipo da mídia da chave
		/// </summary>
		public KeyMediaTypes? KeyMediaType { get; set; }
		/// <summary>
		/// Resultado da autenticação, caso tenha ocorrido erro
		/// </summary>
		public SubjectAuthenticationResult AuthenticationResult { get; set; }
		/// <summary>
		/// Formato do certificado
		/// </summary>
		public CertificateFormats? CertificateFormat { get; set; }
		/// <summary>
		/// Tipo do certificado
		/// </summary>
		public string CertificateType { get; set; }
		/// <summary>
		/// Identificador do titular
		/// </summary>
		public string HolderIdentifier { get; set; }
		/// <summary>
		/// Nome do titular
		/// </summary>
		public string HolderName { get; set; }
		/// <summary>
		/// Email do titular
		/// </summary>
		public string HolderEmailAddress { get; set; }
		/// <summary>
		/// Celular do titular
		/// </summary>
		public string HolderPhone { get; set; }
		/// <summary>
		/// Tempo de espera para emissão de novo certificado
		/// </summary>
		public int? ExpiresIn { get; set; }

		/// <summary>
		/// Se o emissor irá emitir o certificado a partir do CSR
		/// </summary>
		public bool IssueByCsr { get; set; }

		/// <summary>
		/// Indica se a API irá exigir a informação do CSR no método StartIssuing
		/// </summary>
		public bool RequireCsr { get; set; }

		/// <summary>
		/// Indica se o certificado será emitido com a chave privada não exportável
		/// </summary>
		public bool NonExportableKey { get; set; }
	}
}
