using Melsano.AmpliaRegNg.Api.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Parâmetros da requisição de troca de cadastro ADSS durante uma sessão de emissão atual
	/// </summary>
	public class ChangeIssuingSessionAdssUserRequest
	{
		/// <summary>
		/// Identificador do estado atual da emissão na qual o usuário ADSS está sendo alterado 
		/// </summary>
		[Required]
		public string State { get; set; }

		/// <summary>
		/// Novo endereço de email para receber as informações do processo de emissão
		/// </summary>
		[Required]
		[Email]
		public string NewEmailAddress { get; set; }
	}
}
