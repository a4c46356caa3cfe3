/*
 * Request carrying a State string and raw Signature bytes, neither checked by validation
 * attributes.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteAgentRevocationRequest {
        public string State { get; set; }
        public byte[] Signature { get; set; }
    }
}
