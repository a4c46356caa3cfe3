using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for public certificate revocation start
	/// </summary>
	public class PublicStartRevocationRequest : StartRevocationRequest
	{
		/// <summary>
		/// Captcha gerado pelo controlador CaptchaController para se proteger contra bots automatizados
		/// </summary>
		[Required]
		public string Captcha { get; set; }
	}
}
