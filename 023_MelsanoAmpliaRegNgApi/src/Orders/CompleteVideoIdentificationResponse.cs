/*
 * Response returning an IssueKey1 value, a field the prepare-issuing request also accepts.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteVideoIdentificationResponse
	{
		public string IssueKey1 { get; set; }
	}
}
