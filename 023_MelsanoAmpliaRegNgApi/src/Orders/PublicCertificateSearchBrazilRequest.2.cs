using System;
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Request para consulta de certificados válidos no Brasil
	/// </summary>
	public class PublicCertificateSearchBrazilRequest
	{
		/// <summary>
		/// Captcha gerado pelo controlador CaptchaController para se proteger contra bots automatizados
		/// </summary>
		[Required]
		public string Captcha { get; set; }
		/// <summary>
		/// CPF 
		/// </summary>
		[Required]
		[Cpf]
		public string Cpf { get; set; }
		/// <summary>
		/// Data de aniversário 
		/// </summary>
		[BirthDate]
		public DateTime BirthDate { get; set; }
	}
}
