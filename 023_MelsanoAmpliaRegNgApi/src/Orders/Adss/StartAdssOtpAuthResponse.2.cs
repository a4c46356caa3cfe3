namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Resposta da requisição para inicio da autenticação de dois fatores do método CompleteAdssOtpAuth
	/// </summary>
	public class StartAdssOtpAuthResponse : FailableResponse<AdssAuthenticationFailures>
	{
		/// <summary>
		/// Telefone a qual o SMS OTP foi enviado (exibido parcialmente)
		/// </summary>
		public string SentToPhone { get; set; }
		/// <summary>
		/// Email a qual o Email OTP foi enviado (exibido parcialmente)
		/// </summary>
		public string SentToEmail { get; set; }
	}
}
