using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for certificate issuing start
	/// </summary>
	public abstract class StartCertificateIssuingRequest
	{
		/// <summary>
		/// CSR
		/// </summary>
		public string Csr { get; set; }

		/// <summary>
		/// File name that contains the CSR
		/// </summary>
		public string CsrFileName { get; set; }

		/// <summary>
		/// Tipo do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public CryptoDeviceProviders? CryptoDeviceProvider { get; set; }

		/// <summary>
		/// Número de série do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		public string CryptoDeviceSerialNumber { get; set; }

		/// <summary>
		/// Fabricante do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		[MaxLength(255)]
		public string CryptoDeviceManufacturer { get; set; }

		/// <summary>
		/// Modelo do dispositivo de armazenamento de chaves utilizado na emissão do certificado, quando em cartão ou token
		/// </summary>
		[MaxLength(255)]
		public string CryptoDeviceModel { get; set; }

		/// <summary>
		/// Identificador da chave privada para os casos de chaves em dispositivos
		/// </summary>
		[MaxLength(200)]
		public string PrivateKeyId { get; set; }

	}

	/// <inheritdoc/>
	public class AgentStartCertificateIssuingRequest : StartCertificateIssuingRequest
	{
		/// <summary>
		/// State parameter retrieved from the "prepare issuing" method
		/// </summary>
		[Required]
		public string State { get; set; }
	}
}
