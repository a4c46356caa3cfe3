/*
 * Response object with one string property, IssueKey1, and nothing else.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ProtectedIssueKeyResponse
    {
        public string IssueKey1 { get; set; }
    }
}
