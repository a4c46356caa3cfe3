using Melsano.Amplia.Api.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Parâmetros da requisição para inicio de processo de emissão de certificado
	/// </summary>
	public class StartAdssCertificateIssuingRequest
	{
		/// <summary>
		/// Estado da autenticação OTP a ser concluída
		/// </summary>
		[Required]
		public string State { get; set; }

		/// <summary>
		/// PIN de acesso
		/// </summary>
		[Required]
		public string Pin { get; set; }
	}
}
