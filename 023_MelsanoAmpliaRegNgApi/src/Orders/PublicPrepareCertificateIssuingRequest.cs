using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Requisição para iniciar o processo de emissão de certificado
	/// </summary>
	public class PublicPrepareCertificateIssuingRequest : PrepareCertificateIssuingRequest
	{
		/// <summary>
		/// Captcha gerado pelo controlador CaptchaController para se proteger contra bots automatizados
		/// </summary>
		[Required]
		public string Captcha { get; set; }
	}
}
