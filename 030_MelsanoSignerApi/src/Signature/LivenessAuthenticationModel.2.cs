/*
 * Liveness evidence, recorded only as the session id of the check.
 */
namespace Melsano.Signer.Api.Signature {
    public class LivenessAuthenticationModel {
        public string SessionId { get; set; }
    }
}
