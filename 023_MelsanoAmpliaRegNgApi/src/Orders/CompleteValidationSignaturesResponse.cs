/*
 * Response from validation signing telling whether the agent can issue.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteValidationSignaturesResponse
	{
		public bool CanAgentIssue { get; set; }
	}
}
