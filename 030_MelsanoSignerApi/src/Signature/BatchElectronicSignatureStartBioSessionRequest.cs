/*
 * Batch bio session start that carries only the SessionType string.
 */
namespace Melsano.Signer.Api.Signature {
    public class BatchElectronicSignatureStartBioSessionRequest {
        public string SessionType { get; set; }
    }
}
