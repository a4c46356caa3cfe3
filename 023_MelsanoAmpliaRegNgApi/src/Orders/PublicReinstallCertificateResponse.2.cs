using Melsano.Amplia.Api;
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início da reinstalação de um certificado
	/// </summary>
	public class PublicReinstallCertificateResponse : FailableResponse<PublicReinstallCertificateFailures>
	{
		/// <summary>
		/// Binário do certificado
		/// </summary>
		public byte[] CertificateContent { get; set; }
		/// <summary>
		/// Tipo da mídia onde a chave está armazenada
		/// </summary>
		public KeyMediaTypes KeyMediaType { get; set; }
		/// <summary>
		/// Identificador da chave privada
		/// </summary>
		public string PrivateKeyId { get; set; }
		/// <summary>
		/// Nome do certificado do titular
		/// </summary>
		public string HolderName { get; set; }
		/// <summary>
		/// Nome do certificado da autoridade certificadora
		/// </summary>
		public string AuthorityName { get; set; }
		/// <summary>
		/// Data de inicio da vigência
		/// </summary>

		public DateTimeOffset? CertificateValidityStart { get; set; }
		/// <summary>
		/// Data do fim da vigência
		/// </summary>
		public DateTimeOffset? CertificateValidityEnd { get; set; }
		/// <summary>
		/// Resultado da autenticação, caso tenha ocorrido erro
		/// </summary>
		public SubjectAuthenticationResult AuthenticationResult { get; set; }
	}
}
