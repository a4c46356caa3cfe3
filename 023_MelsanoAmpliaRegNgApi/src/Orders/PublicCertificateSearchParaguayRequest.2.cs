using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Request para consulta de certificados válidos no Paraguay
	/// </summary>
	public class PublicCertificateSearchParaguayRequest
	{
		/// <summary>
		/// Captcha gerado pelo controlador CaptchaController para se proteger contra bots automatizados
		/// </summary>
		[Required]
		public string Captcha { get; set; }

		/// <summary>
		/// Tipo da identificação do titular do certificado: RUC, CI.
		/// </summary>
		[RequiredNonDefault]
		public ParaguayDocumentTypes IdentificationType { get; set; }

		/// <summary>
		/// Número da identificação do titular do certificado.
		/// Se o tipo for RUC, este número deve conter 14 caracteres numéricos (DV é ignorado).
		/// Se o tipo for RZ, este número deve conter no máximo 20 caracteres.
		/// Se o tipo for CI, este número deve conter no máximo 12 caracteres numéricos.
		/// </summary>
		[Required]
		[MaxLength(20)]
		public string Identification { get; set; }
	}
}
