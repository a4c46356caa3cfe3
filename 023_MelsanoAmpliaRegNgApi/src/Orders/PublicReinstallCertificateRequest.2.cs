using Melsano.Amplia.Api;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Requisição para reinstalação de certificado
	/// </summary>
	public class PublicReinstallCertificateRequest : SubjectOperationRequest
	{
		/// <summary>
		/// Captcha gerado pelo controlador CaptchaController para se proteger contra bots automatizados
		/// </summary>
		[Required]
		public string Captcha { get; set; }
	}
}
