/*
 * Response body for creating a diag, which returns a Ticket string.
 */
namespace Melsano.Cloud.Api.Models
{
	public class CreateDiagResponse
	{
		public string Ticket { get; set; }
	}
}
