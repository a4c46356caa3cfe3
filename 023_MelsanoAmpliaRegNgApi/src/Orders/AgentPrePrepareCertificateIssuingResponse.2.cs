/*
 * Response whose only content is a State string, like the one many requests here carry.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AgentPrePrepareCertificateIssuingResponse {
        public string State { get; set; }
    }
}
