using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resultado do método de reenvio das instruções de emissão
	/// </summary>
	public class SendCertificateIssueInstructionsResponse : FailableResponse<SendCertificateIssueInstructionsFailures>
	{
		/// <summary>
		/// Tempo em que se devere tentar o reenvio novamente, em segundos
		/// </summary>
		public int? CanResendIn { get; set; }
	}
}
