/*
 * Public bio session start that adds Ticket to the inherited FlowActionId and SessionType.
 */
namespace Melsano.Signer.Api.Signature {
    public class PublicElectronicSignatureStartBioSessionRequest : ElectronicSignatureStartBioSessionRequest {
        public string Ticket { get; set; }
    }
}
