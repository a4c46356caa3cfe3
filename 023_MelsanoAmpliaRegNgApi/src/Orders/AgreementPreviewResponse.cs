/*
 * Response holding only a URL for the agreement preview.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AgreementPreviewResponse
	{
		public string Url { get; set; }
	}
}
