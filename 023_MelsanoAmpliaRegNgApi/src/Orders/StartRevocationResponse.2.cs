using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do início do processo de revogação
	/// </summary>
	public class StartRevocationResponse : FailableResponse<StartRevocationFailures>
	{
		/// <summary>
		/// Estado
		/// </summary>
		public string State { get; set; }
		/// <summary>
		/// URL contendo o documento que deverá ser assinado para solicitar a revogação
		/// </summary>
		public string RevocationRequestLetterUrl { get; set; }
		/// <summary>
		/// Informa quanto tempo falta para expirar o o pedido de revogação
		/// </summary>
		public int? ExpiresIn { get; set; }
		/// <summary>
		/// Resultado da autenticação
		/// </summary>
		public SubjectAuthenticationResult AuthenticationResult { get; set; }

	}
}
