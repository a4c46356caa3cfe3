/*
 * Request body for creating a diag, which carries its Data as a string.
 */
namespace Melsano.Cloud.Api.Models
{
	public class CreateDiagRequest
	{
		public string Data { get; set; }
	}
}
