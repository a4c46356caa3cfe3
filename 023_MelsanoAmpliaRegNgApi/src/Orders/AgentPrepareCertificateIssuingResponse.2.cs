/*
 * Extends FailableResponse for AgentPrepareCertificateIssuingFailures, adding a State string and a
 * lock-state model.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AgentPrepareCertificateIssuingResponse : FailableResponse<AgentPrepareCertificateIssuingFailures> {
        public string State { get; set; }
        public AuthenticationLockStateModel LockState { get; set; }
    }
}
