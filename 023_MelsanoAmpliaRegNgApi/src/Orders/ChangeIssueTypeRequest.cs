/*
 * Request naming the issue type an order should switch to.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class ChangeIssueTypeRequest
	{
		public IssueTypes IssueType { get; set; }
	}
}
