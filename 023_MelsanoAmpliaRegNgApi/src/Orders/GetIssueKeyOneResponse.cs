/*
 * Response carrying one IssueKey1 string.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class GetIssueKeyOneResponse {
        public string IssueKey1 { get; set; }
    }
}
