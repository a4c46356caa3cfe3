/*
 * Response returning one IssueKey1 string, the value AgentPrepareCertificateIssuingRequest accepts
 * as optional input.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteVideoIdentificationResponse {
        public string IssueKey1 { get; set; }
    }
}
