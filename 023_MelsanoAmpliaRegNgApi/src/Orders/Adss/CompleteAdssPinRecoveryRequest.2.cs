using Melsano.AmpliaRegNg.Api.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
	/// <summary>
	/// Parâmetros da requisição da conclusão do método AdssStartUserPinRecovery
	/// </summary>
	public class CompleteAdssPinRecoveryRequest : CompleteAdssOtpAuthRequest
	{
		/// <summary>
		/// Novo PIN a ser associado ao usuário
		/// </summary>
		[Required]
		public string NewPin { get; set; }
	}
}
