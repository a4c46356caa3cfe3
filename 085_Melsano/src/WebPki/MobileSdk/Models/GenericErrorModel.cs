/*
 * Carries only a message string, with no code or detail.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class GenericErrorModel
	{
		public string Message { get; set; }
	}
}
