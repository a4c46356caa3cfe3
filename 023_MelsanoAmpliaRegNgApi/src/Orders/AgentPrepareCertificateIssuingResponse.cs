/*
 * Failable prepare-issuing result returning a State plus the authentication lock status.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AgentPrepareCertificateIssuingResponse : FailableResponse<AgentPrepareCertificateIssuingFailures>
	{
		public string State { get; set; }
		public AuthenticationLockStateModel LockState { get; set; }
	}
}
