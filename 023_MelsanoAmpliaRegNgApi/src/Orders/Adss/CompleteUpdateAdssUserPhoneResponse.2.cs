using Melsano.AmpliaRegNg.Api.Infrastructure;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Resultado da conclusão do método StartUpdateAdssUserRequest
	/// </summary>
	public class CompleteUpdateAdssUserPhoneResponse : CompleteAdssOtpAuthResponse
	{
		/// <summary>
		/// Informações do cadastro do usuário ADSS
		/// </summary>
		public AdssUserRegistrationModel UserRegistration { get; set; }
	}
}
