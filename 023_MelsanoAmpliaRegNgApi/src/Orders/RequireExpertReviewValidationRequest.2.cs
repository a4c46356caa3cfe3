using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados de requisição de nova avaliação especialista
	/// </summary>
	public class RequireExpertReviewValidationRequest
	{
		/// <summary>
		/// Identificador da validação do documento
		/// </summary>
		public Guid DocumentValidationId { get; set; }

	}
}
