using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parametros de validacao do passo de verificarcao no SAF
	/// </summary>
	public class OrderSafValidationStepRequest
	{
		/// <summary>
		/// Indica que o pedido está suspeito
		/// </summary>
		public bool Suspected{ get; set; }

		/// <summary>
		/// Arquivo que contém a biometria de rosto do titular
		/// </summary>
		public FileModel FaceBiometrics { get; set; }
	}
}
