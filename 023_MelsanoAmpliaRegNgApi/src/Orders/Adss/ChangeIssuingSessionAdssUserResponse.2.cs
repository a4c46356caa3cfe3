namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Resposta da requisição de troca de cadastro ADSS durante uma sessão de emissão atual
	/// </summary>
	public class ChangeIssuingSessionAdssUserResponse
	{
		/// <summary>
		/// Estado do pedido
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// Informações do novo cadastro de usuário ADSS
		/// </summary>
		public AdssUserRegistrationModel UserRegistration { get; set; }
		/// <summary>
		/// Tempo de expiração do cadastro ADSS, em segundos
		/// </summary>
		public long ExpiresIn { get; set; }
	}
}
