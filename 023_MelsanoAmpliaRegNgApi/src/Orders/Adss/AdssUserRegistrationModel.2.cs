namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Informações sobre um registro de usuário no ADSS.Cloud
	/// </summary>
	public class AdssUserRegistrationModel
	{
		/// <summary>
		/// Id do usuário no ADSS.Cloud
		/// </summary>
		public string UserId { get; set; }
		/// <summary>
		/// Se o usuário está ou não registrado no ADSS.Cloud
		/// </summary>
		public bool IsRegistered { get; set; }
		/// <summary>
		/// Se o usuário está ativo ou não no ADSS.Cloud
		/// </summary>
		public bool? IsActive { get; set; }
		/// <summary>
		/// Email alvo a receber o OTP de confirmação
		/// </summary>
		public string EmailAddress { get; set; }
		/// <summary>
		/// Telefone alvo a receber o SMS OTP de confirmação (com todos os dígitos ocultados exceto o final)
		/// </summary>
		public string PhoneNumberHint { get; set; }
	}
}
