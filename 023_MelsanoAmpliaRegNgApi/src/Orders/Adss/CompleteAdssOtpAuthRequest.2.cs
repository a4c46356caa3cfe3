using Melsano.AmpliaRegNg.Api.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Parâmetros da requisição da conclusão do método StartAdssOtpAuth
	/// </summary>
	public class CompleteAdssOtpAuthRequest
	{
		/// <summary>
		/// Estado da autenticação OTP a ser concluída
		/// </summary>
		[Required]
		public string State { get; set; }
		/// <summary>
		/// Código recebido por SMS pelo usuário
		/// </summary>
		[Required]
		public string SmsOtp { get; set; }
		/// <summary>
		/// Código recebido por Email pelo usuário
		/// </summary>
		[Required]
		public string EmailOtp { get; set; }
	}
}
